using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Rays through the voxels, voxel by voxel (not against the meshes). A ray stops at the first
    /// voxel with a type and at least minVolume, or, for fluid types, only when hitFluid is set
    /// and the volume reaches minFluidVolume (minVolume when that is negative). Voxels of blocks
    /// that are not loaded are passed through.
    /// </summary>
    public static class TerrainRaycaster
    {
        /// <summary>
        /// Rays of unbounded length stop after this many blocks.
        /// </summary>
        const float kMaxBlocksPerRay = 8f;

        public static bool Raycast(WorldEngine engine, Ray ray, float maxDistance, ref VoxelRaycastHit hit, float minVolume = 0.5f, bool hitFluid = true, float minFluidVolume = -1f)
        {
            return Raycast(engine, ray.origin, ray.direction, maxDistance, ref hit, minVolume, hitFluid, minFluidVolume);
        }

        public static bool Raycast(WorldEngine engine, Vector3 origin, Vector3 direction, float maxDistance, ref VoxelRaycastHit hit, float minVolume = 0.5f, bool hitFluid = true, float minFluidVolume = -1f)
        {
            TerrainInformation info = engine.Informations;
            VectorI3 blockCoordinates = info.GetBlockFromWorldPosition(origin);
            Vector3 local = (origin - info.GetBlockWorldPosition(blockCoordinates)) / info.Scale;
            maxDistance = Mathf.Min(maxDistance, kMaxBlocksPerRay * info.BlockSizeX);
            return March(engine, blockCoordinates, local, direction, maxDistance / info.Scale, ref hit, minVolume, hitFluid, minFluidVolume);
        }

        /// <summary>
        /// From the centre of a block-local voxel, for up to maxVoxels voxels.
        /// </summary>
        public static bool Raycast(TerrainBlock block, int x, int y, int z, Vector3 direction, int maxVoxels, ref VoxelRaycastHit hit, float minVolume = 0.5f, bool hitFluid = true)
        {
            return March(block.Parent, block.Coordinates, new Vector3(x + 0.5f, y + 0.5f, z + 0.5f), direction, maxVoxels, ref hit, minVolume, hitFluid, -1f);
        }

        /// <summary>
        /// Straight down from the position to the terrain's surface: the point where the column
        /// of the voxel hit has its top, and the surface normal there.
        /// </summary>
        public static bool RaycastVectorDown(WorldEngine engine, Vector3 position, out Vector3 point, out Vector3 normal, bool hitFluid = false)
        {
            VoxelRaycastHit hit = new VoxelRaycastHit();
            if (!Raycast(engine, position, Vector3.down, float.PositiveInfinity, ref hit, TerrainMarchingCubes.isolevel, hitFluid))
            {
                point = position;
                normal = Vector3.up;
                return false;
            }
            point = TerrainSurfaceUtility.GetHeight(hit.Block, hit.Block.Information.GetVoxelWorldPosition(hit.Block.Coordinates, hit.x, hit.y, hit.z), out normal);
            point.x = position.x;
            point.z = position.z;
            return true;
        }

        /// <summary>
        /// Steps from voxel to voxel along the ray (start in voxels relative to the block's
        /// origin), always into the neighbour whose face the ray leaves through.
        /// </summary>
        static bool March(WorldEngine engine, VectorI3 blockCoordinates, Vector3 start, Vector3 direction, float maxVoxels, ref VoxelRaycastHit hit, float minVolume, bool hitFluid, float minFluidVolume)
        {
            direction = direction.normalized;
            if (minFluidVolume < 0f)
            {
                minFluidVolume = minVolume;
            }
            int x = Mathf.FloorToInt(start.x), y = Mathf.FloorToInt(start.y), z = Mathf.FloorToInt(start.z);
            int stepX = direction.x > 0f ? 1 : -1, stepY = direction.y > 0f ? 1 : -1, stepZ = direction.z > 0f ? 1 : -1;
            float deltaX = direction.x != 0f ? Mathf.Abs(1f / direction.x) : float.PositiveInfinity;
            float deltaY = direction.y != 0f ? Mathf.Abs(1f / direction.y) : float.PositiveInfinity;
            float deltaZ = direction.z != 0f ? Mathf.Abs(1f / direction.z) : float.PositiveInfinity;
            float nextX = direction.x != 0f ? deltaX * (stepX > 0 ? x + 1 - start.x : start.x - x) : float.PositiveInfinity;
            float nextY = direction.y != 0f ? deltaY * (stepY > 0 ? y + 1 - start.y : start.y - y) : float.PositiveInfinity;
            float nextZ = direction.z != 0f ? deltaZ * (stepZ > 0 ? z + 1 - start.z : start.z - z) : float.PositiveInfinity;
            VoxelPalette palette = engine.Palette;
            for (float travelled = 0f; travelled <= maxVoxels; )
            {
                VectorI3 voxel = new VectorI3(x, y, z);
                TerrainBlock block = engine.GetBlockFromCoordinates(engine.Informations.GetAroundBlock(blockCoordinates, ref voxel));
                if (block != null)
                {
                    byte type = 0;
                    float volume = 0f;
                    block.GetByteAndFloat(voxel.x, voxel.y, voxel.z, ref type, ref volume, true);
                    if (type != 0)
                    {
                        VoxelTypes kind = palette.GetType(type);
                        if (kind == VoxelTypes.FLUID ? (hitFluid && volume >= minFluidVolume) : volume >= minVolume)
                        {
                            hit.Block = block;
                            hit.x = voxel.x;
                            hit.y = voxel.y;
                            hit.z = voxel.z;
                            hit.VoxelType = kind;
                            return true;
                        }
                    }
                }
                if (nextX <= nextY && nextX <= nextZ)
                {
                    travelled = nextX;
                    nextX += deltaX;
                    x += stepX;
                }
                else if (nextY <= nextZ)
                {
                    travelled = nextY;
                    nextY += deltaY;
                    y += stepY;
                }
                else
                {
                    travelled = nextZ;
                    nextZ += deltaZ;
                    z += stepZ;
                }
            }
            return false;
        }
    }
}
