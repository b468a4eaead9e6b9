/*
 * Console command rct that discards the stored voxel data of the chunk the local player is in,
 * then rebuilds that chunk's mesh.
 */
using System.Collections.Generic;
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class CResetChunkTerrain : ConsoleCommand {
        private CResetChunkTerrain() : base("rct", "reset chunk terrain") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            var block = g.Player.Block.TerrainBlock;
            var voxel = block.GetVoxelFromWorldPosition(g.Player.Position);
            var chunkId = block.GetChunkIdFromVoxel(voxel.x, voxel.y, voxel.z);
            var chunk = new TerrainEngine.TerrainChunk(block, chunkId);

            WorldBlockData worldBlockData = block.GetWorldBlockData();
            // The entry is removed under a lock on the voxel dictionary itself, and the rebuild is
            // requested only after the lock is released.
            lock (worldBlockData._voxelData) {
                worldBlockData._voxelData.Remove(chunkId);
            }

            g.World.Engine.GetTerrainProcessor()
                .RebuildChunkMeshes(new List<TerrainEngine.TerrainChunk> { chunk },
                    Callback.Empty);
        }
    }
}
