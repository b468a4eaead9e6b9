/*
 * Estimates how enclosed the player or free camera is by casting a grid of upward voxel rays and
 * checking cached cave-biome data. It then eases a public intensity toward that estimate every
 * frame. Update picks the test position, GetCaveIntensity returns a target from 0 to 1, and Update
 * steps PlayerCaveIntensity toward it and derives IsPlayerInCave from the result.
 */
using UnityEngine;
using ylands;

public class TerrainObjectCaveDetector : MonoBehaviour
{
    /// <summary>
    /// Hit count at which the cave-biome cache is consulted; near the surface, a cave biotope also
    /// adds this many hits, capped at the ray total.
    /// </summary>
    private const int MinRayToCaveOverrideRaycastRatio = 8;
    public bool IsPlayerInCave = false;
    public float PlayerCaveIntensity = 0;

    /// <summary>
    /// The rays form a square grid with 2*RaysCount+1 rays per side, RaySpace voxels apart, so the
    /// default of 2 gives 25 rays.
    /// </summary>
    public int RaysCount = 2;
    public int RaySpace = 2;
    public int MinRayToEnable = 18;
    public float RayDistance = 30.0f;
    public float m_IntensityPerSecond = 0.5f;

    public float LightIntesity { get; private set; }
    public Light MainLight { set { m_MainLight = value; this.LightIntesity = m_MainLight.intensity; } }
    Light m_MainLight;
    float TargetPlayerCaveIntensity;
    // Use this for initialization
    public void Awake()
    {
        this.IsPlayerInCave = false;
        // Needs a scene object named "Directional light" that carries a Light component.
        this.MainLight = GameObject.Find("Directional light").GetComponent<Light>();
    }

    private float GetCaveIntensity(Vector3 testPosition)
    {
        if (testPosition == Vector3.zero)
        {   // Do not detect camera on zero. Something is wrong in this case. 
            return 0;
        }

        var engine = g.World.Engine;

        int i, j;
        int pointX = 0;
        int pointY = 0;
        int pointZ = 0;

        int halfPointCount = 0;
        TerrainEngine.VoxelRaycastHit testHit = new TerrainEngine.VoxelRaycastHit();
        // Total number of rays, used as the top of the final ratio: RaysCount 2 gives 5*5 = 25.
        int raysCount = (this.RaysCount + this.RaysCount + 1) * (this.RaysCount + this.RaysCount + 1);
        TerrainEngine.TerrainBlock voxelBlock = TerrainEngine.WorldEngineExt.GetBlockFromWorldPosition(engine, testPosition);
        if (voxelBlock == null)
        {
            return 0;
        }
        VectorI3 testPositionVoxel = voxelBlock.GetVoxelFromWorldPosition(testPosition);
        
        for (i = -this.RaysCount; i <= this.RaysCount; ++i)
        {
            for (j = -this.RaysCount; j <= this.RaysCount; ++j)
            {
                pointX = testPositionVoxel.x + i * this.RaySpace;
                // Each ray starts three voxels above the test voxel; the coordinates go by ref
                // through GetAroundBlock to the raycast with the block it returns, and a null
                // block counts as no hit.
                pointY = testPositionVoxel.y + 3;
                pointZ = testPositionVoxel.z + j * this.RaySpace;
                TerrainEngine.TerrainBlock block = voxelBlock.GetAroundBlock(ref pointX, ref pointY, ref pointZ);
                if (block != null && TerrainEngine.TerrainRaycaster.Raycast(block, pointX, pointY, pointZ, Vector3.up, (int)this.RayDistance, ref testHit))
                {
                    halfPointCount++;
                }
            }
        }

        if (halfPointCount >= MinRayToCaveOverrideRaycastRatio)
        {
            var cacheData = voxelBlock.Voxels.GetCachedCaveBiomeData();
            if (cacheData != null)
            {
                // With enough cover and a nonzero cave biotope at the test voxel, positions below
                // y -5 count as fully in a cave; higher ones get a bonus, so 12 hits become
                // min(20, 25) = 20.
                if (cacheData.GetCaveBiotopeFast(testPositionVoxel.x, testPositionVoxel.y, testPositionVoxel.z) != (byte)0)
                {
                    if (testPosition.y < -5)
                    { // Cave position NO sky can see, we have to calculate with ray Count
                        return 1;
                    }
                    else
                    { // Cave position near surface
                        halfPointCount = Mathf.Min(halfPointCount + MinRayToCaveOverrideRaycastRatio, raysCount);
                    }
                }
            }
        }
        else if (testPosition.y < -5)
        {   // Mayby cave near ground? 
            // Below y -5, a cave biotope alone returns 1, even when few rays hit.
            var cacheData = voxelBlock.Voxels.GetCachedCaveBiomeData();
            if (cacheData != null)
            {
                if (cacheData.GetCaveBiotopeFast(testPositionVoxel.x, testPositionVoxel.y, testPositionVoxel.z) != (byte)0)
                {
                    return 1;
                }
            }
        }

        if (halfPointCount >= this.MinRayToEnable)
        {
            // Scales linearly from MinRayToEnable up to the ray total: with the defaults 18 and
            // 25, 22 hits give (22-18)/(25-18) ≈ 0.57, and 25 hits give 1.
            return (float)(halfPointCount - this.MinRayToEnable) / (float)(raysCount - this.MinRayToEnable);
        }

        return 0;
    }

    void Update()
    {
        Vector3 updateTerrainPosition = Vector3.zero;

        if (g.CameraMgr != null && g.CameraMgr.activeCamera != null && g.CameraMgr.activeCamera.GetCameraType() == CCameraManager.ECameraType.Free)
        {
            updateTerrainPosition = g.CameraMgr.activeCamera.transform.position;
        }
        else
        {
            updateTerrainPosition = this.transform.position;
        }

        TargetPlayerCaveIntensity = GetCaveIntensity(updateTerrainPosition);

        // Moves toward the target at m_IntensityPerSecond without overshooting; at 0.5, going from
        // 0 to 1 takes two seconds.
        if (PlayerCaveIntensity < TargetPlayerCaveIntensity)
        {
            PlayerCaveIntensity += Time.deltaTime * m_IntensityPerSecond;
            if (PlayerCaveIntensity > TargetPlayerCaveIntensity)
            {
                PlayerCaveIntensity = TargetPlayerCaveIntensity;
            }
        }
        else if (PlayerCaveIntensity > TargetPlayerCaveIntensity)
        {
            PlayerCaveIntensity -= Time.deltaTime * m_IntensityPerSecond;
            if (PlayerCaveIntensity < TargetPlayerCaveIntensity)
            {
                PlayerCaveIntensity = TargetPlayerCaveIntensity;
            }
        }

        // Stays true while the intensity fades out, until it reaches exactly 0.
        IsPlayerInCave = PlayerCaveIntensity > 0;
    }
}
