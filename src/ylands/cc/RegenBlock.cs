/*
 * Console command rb that regenerates the terrain of the block the issuing player resides in.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class RegenBlock : ConsoleCommand {
        private RegenBlock()
            : base("rb", "regen block")
        {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            var block = context.Instigator.ResidentTerrainBlock;
            // The input e only resets the persisted biome data for the block's coordinates and
            // skips regeneration.
            if (context.Input == "e") {
                PersistentBiomeData.Reset(block.Coordinates);
                return;
            }
            var gen = new ApplyYlandHeightmapGenerationStep(g.GameState.Settings);
            // temp is only the ref argument that Generate requires; its value afterwards is
            // ignored.
            int temp = 0;
            gen.Generate(
                new TerrainEngine.WorldBlockGenerationContext { Block = block.Voxels },
                GameTaskThread.Instance,
                ref temp
            );
        }
    }
}
