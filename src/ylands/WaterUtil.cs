/*
 * Decides whether water lies ahead of a position by probing the voxel terrain straight down from a
 * point in front of it. A physics raycast then checks that no collider sits above that water.
 */
namespace ylands
{
    using TerrainEngine;
    using UnityEngine;

    public static class WaterUtil
    {
        public static bool IsFacingWater(WorldEngine engine, Vector3 position, Vector3 forward, float distance, int up_offset, int rclen, ref VoxelRaycastHit rh)
        {
            // The probe point is distance units along forward, raised by up_offset. The voxel ray
            // then goes down from there for rclen voxels.
            Vector3 pos_ahead = position + (distance*forward) + (Vector3.up*up_offset);
            TerrainBlock block_ahead = engine.GetBlockFromWorldPosition(pos_ahead);
            // There is no water where no block is loaded.
            if(block_ahead == null) return false;
            VectorI3 block_vox_ahead = block_ahead.GetVoxelFromWorldPosition(pos_ahead);
            bool hit = TerrainRaycaster.Raycast(block_ahead, block_vox_ahead.x, block_vox_ahead.y, block_vox_ahead.z, Vector3.down, rclen, ref rh, 0.1F, true);
            if (!hit) return false;

            // if there's a physical obstacle between the hit point and the water, consider there's no water
            RaycastHit obstructionHit = new RaycastHit();
            if (Physics.Raycast(pos_ahead, Vector3.down, out obstructionHit, Mathf.Infinity, g.Constant.LayerTerrainOrBuildingMask)) {
                // A terrain or building collider hit above the voxel hit point means the water is
                // covered, and false is returned.
                if (obstructionHit.point.y > TerrainSurfaceUtility.GetWorldPosition(rh.Block, rh.x, rh.y, rh.z).y) {
                    return false;
                }
            }

            // True only when the voxel ray stopped on a fluid voxel.
            return rh.VoxelType == VoxelTypes.FLUID;
        }

        /// <summary>
        /// Same test for callers that do not need the hit details.
        /// </summary>
        public static bool IsFacingWater(WorldEngine engine, Vector3 position, Vector3 forward, float distance, int upoff, int rclen)
        {
            VoxelRaycastHit rh = new VoxelRaycastHit();
            return IsFacingWater(engine, position, forward, distance, upoff, rclen, ref rh);
        }
    }
}
