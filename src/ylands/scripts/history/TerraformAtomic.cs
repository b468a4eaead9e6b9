/*
 * Records a terrain edit as a list of per-voxel entries holding the old and new type and volume.
 * Undo reapplies the old values and redo reapplies the new ones. Each pass queues one voxel point
 * per entry on a direct terrain modification source. The block is looked up from its stored
 * coordinates, the set-type-and-set-volume operation is used, and the payload has no flags. The
 * using block disposes the source once every point has been added.
 */
using ylands;
using System.Collections.Generic;

namespace ylands.scripts.history
{
    public class TerraformAtomic : HistoryAtomic
    {
        private List<VoxelHistory> m_VoxelsHistory;

        /// <summary>
        /// The list is kept by reference, not copied.
        /// </summary>
        public TerraformAtomic(List<VoxelHistory> voxelsHistory)
        {
            m_VoxelsHistory = voxelsHistory;
        }

        public override void Undo()
        {
            VoxelModificationPayload payload = new VoxelModificationPayload();
            payload.Flags = VoxelModificationFlags.NONE;

            TerrainEngine.WorldEngine worldEngine = g.World.Engine;
            // Every point is added inside the using block, so Dispose runs only after the whole
            // list has been queued.
            using (ylands.DirectTerrainModificationSource voxelUpdates = ylands.DirectTerrainModificationSource.New())
            {
                foreach (VoxelHistory voxelHistory in m_VoxelsHistory)
                {
                    // Blocks are looked up from stored coordinates on each pass instead of being
                    // kept as objects in the history.
                    voxelUpdates.Add(new TerrainEngine.VoxelPoint(
                        worldEngine.GetBlockFromCoordinates(voxelHistory.blockPos),
                        voxelHistory.voxelPos.x,
                        voxelHistory.voxelPos.y,
                        voxelHistory.voxelPos.z,
                        voxelHistory.originType,
                        voxelHistory.originVolume,
                        global::VoxelModificationType.SET_TYPE_SET_VOLUME,
                        payload._rawView));
                }
            }
        }

        public override void Redo()
        {
            VoxelModificationPayload payload = new VoxelModificationPayload();
            payload.Flags = VoxelModificationFlags.NONE;

            TerrainEngine.WorldEngine worldEngine = g.World.Engine;
            using (ylands.DirectTerrainModificationSource voxelUpdates = ylands.DirectTerrainModificationSource.New())
            {
                foreach (VoxelHistory voxelHistory in m_VoxelsHistory)
                {
                    // Built the same way as in Undo, but with the new type and volume in place of
                    // the original ones.
                    voxelUpdates.Add(new TerrainEngine.VoxelPoint(
                        worldEngine.GetBlockFromCoordinates(voxelHistory.blockPos),
                        voxelHistory.voxelPos.x,
                        voxelHistory.voxelPos.y,
                        voxelHistory.voxelPos.z,
                        voxelHistory.newType,
                        voxelHistory.newVolume,
                        global::VoxelModificationType.SET_TYPE_SET_VOLUME,
                        payload._rawView));
                }
            }
        }
    }
}
