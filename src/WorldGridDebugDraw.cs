/*
 * Draws, in the gizmo pass, a 9 by 9 by 9 grid of 96-unit wire cubes around the block that holds
 * the main camera.
 */
using TerrainEngine;
using UnityEngine;

public class WorldGridDebugDraw : MonoBehaviour
{
    public Color GridColor = Color.blue;
    public bool DrawBlocks = true;

    public void OnDrawGizmos()
    {
        if (!DrawBlocks)
            return;

        var cam = Camera.main;
        if (!cam)
            return;

        Gizmos.color = GridColor;
        var blockPos = TerrainInformation.GetBlockFromWorldPositionStatic(cam.transform.position);
        var cubeSize = 96f;

        for (var z = blockPos.x - 4; z <= blockPos.x + 4; ++z)
        for (var y = blockPos.y - 4; y <= blockPos.y + 4; ++y)
        for (var x = blockPos.z - 4; x <= blockPos.z + 4; ++x)
        {
            // The centre is the block index times 96 plus half a cube, so index 1 on an axis is
            // centred at 144. The loop variable named z walks blockPos.x and fills the vector's x
            // slot, so the axes line up.
            var p = new Vector3(z, y, x) * cubeSize + Vector3.one * cubeSize / 2;
            Gizmos.DrawWireCube(p, new Vector3(cubeSize, cubeSize, cubeSize));
        }
    }
}
