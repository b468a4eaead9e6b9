/*
 * Console command tfrgen that rebuilds the meshes of a cube of terrain chunks around the local
 * player, with an optional radius in chunks.
 */
using System.Collections.Generic;
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class CForceTerrainRegen : ConsoleCommand {
        CForceTerrainRegen() : base("tfrgen",
            "Force terrain regeneration in perimeter around player") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            var i = 0;
            // Empty input keeps the radius at 0, which rebuilds only the chunk the player stands
            // in; non-numeric input prints the usage.
            if (context.Input != string.Empty && !int.TryParse(context.Input, out i)) {
                context.WarningMessage("usage: /tfrgen [radius in chunks]");
                return;
            }

            var block = context.Instigator.Block.TerrainBlock;
            var voxel = block.GetVoxelFromWorldPosition(g.Player.Position);
            var chunkId = block.GetChunkIdFromVoxel(voxel.x, voxel.y, voxel.z);
            TerrainEngine.TerrainChunk chunkRoot =
                new TerrainEngine.TerrainChunk(block, chunkId);
            // Steps i times with index [0, 0, 0] to reach the corner chunk where the grid walk
            // starts.
            for (var j = i; j > 0; j--)
                chunkRoot = chunkRoot[0, 0, 0];
            var chunkList = new List<TerrainEngine.TerrainChunk>();

            var modif =
                context.Instigator.World.Engine.GetModificationInterface();
            TerrainEngine.TerrainChunk xChunk = chunkRoot;
            // Each axis spans 2i+1 chunks. Index 2 advances along one axis while 1 holds the
            // others, so radius 1 gives 3 x 3 x 3 = 27 chunks; a negative radius leaves the list
            // empty.
            for (var x = 0; x < i * 2 + 1; x++) {
                TerrainEngine.TerrainChunk yChunk = xChunk;
                for (var y = 0; y < i * 2 + 1; y++) {
                    TerrainEngine.TerrainChunk zChunk = yChunk;
                    for (var z = 0; z < i * 2 + 1; z++) {
                        chunkList.Add(zChunk);
                        zChunk = zChunk[1, 1, 2];
                    }
                    yChunk = yChunk[1, 2, 1];
                }
                xChunk = xChunk[2, 1, 1];
            }
            g.World.Engine.GetTerrainProcessor()
                .RebuildChunkMeshes(chunkList, Callback.Empty);
        }
    }
}
