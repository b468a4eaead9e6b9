using System;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;

[Collection("Engine")]
public class TerramorphTests
{
    // The ground in the 3 x 3 x 3 voxels around a voxel, and how many of them are ore (voxel 3).
    static float Ground(TerrainBlock block, VectorI3 voxel, out int ore)
    {
        float sum = 0f;
        ore = 0;
        for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
                for (int z = -1; z <= 1; z++)
                {
                    sum += block.GetFloat(voxel.x + x, voxel.y + y, voxel.z + z, true);
                    if (block.GetByte(voxel.x + x, voxel.y + y, voxel.z + z, true) == 3) ore++;
                }
        return sum;
    }

    // A player holding the shipped terraformer, set to ore, makes a stroke in each of its other modes on the ground
    // beside it (the batch YUltraTerraformAction makes of the aimed spot, through the world engine's modification
    // interface): painting turns the ground there to ore without adding any, adding raises ore ground, smoothing
    // reshapes that bump, and flattening takes down a bump added beside it.
    [Fact]
    public void TerraformerPaintsAddsSmoothsAndFlattensTheGround()
    {
        PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!g.World.bSimulating && clock.Elapsed.TotalSeconds < 30)
            {
                EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(10);
            }
            Player player = g.Player;
            var item = player.AddItem(g.DB.GetItem(new AssetID(22)), 1, InventoryChangeCause.LOOT_MANUAL, true);
            var terraformer = item.GetUltraTerraformer();
            terraformer.MorphShape = UltraTerraformingContext.Shape.Sphere;
            terraformer.MorphSize = 2f;
            terraformer.MorphVoxelType = new AssetID(3);
            player.SetActiveItem(item);
            var instigator = new PlayerTerraformerInstigator(player);
            var batch = typeof(g).Assembly.GetType("ylands.YUltraTerraformAction+BatchGenerator").GetMethod("Acquire");

            // One stroke at x beside the player; frames run until the ground there has changed (or 20 s).
            void Stroke(UltraTerraformingContext.Mode mode, int x, Func<float, float, int, int, bool> done)
            {
                terraformer.MorphMode = mode;
                TerraformingInfo info = null;
                RaycastHit hit = default(RaycastHit);
                var ray = new Ray(player.Position + new Vector3(x, 30, 0), Vector3.down);
                Assert.True(CActorDigging.RaycastTerrain(g.World.Engine, ray, 60f, ref info, new UltraTerraformingContext(instigator), ref hit));
                float before = Ground(info.block, info.voxel, out int oreBefore), after = before;
                int oreAfter = oreBefore;
                g.World.Engine.GetModificationInterface().EnqueueModificationGenerator((ITerrainModificationSource)batch.Invoke(null, new object[] { info, instigator }));
                var wait = System.Diagnostics.Stopwatch.StartNew();
                while (!done(before, after, oreBefore, oreAfter) && wait.Elapsed.TotalSeconds < 20)
                {
                    EngineLoop.Step(0.1f);
                    System.Threading.Thread.Sleep(10);
                    after = Ground(info.block, info.voxel, out oreAfter);
                }
                Assert.True(done(before, after, oreBefore, oreAfter), mode + ": ground " + before + " -> " + after + ", ore " + oreBefore + " -> " + oreAfter);
            }

            Stroke(UltraTerraformingContext.Mode.Paint, 5, (before, after, oreBefore, oreAfter) => oreAfter > oreBefore && after == before);
            Stroke(UltraTerraformingContext.Mode.AddVolume, -5, (before, after, oreBefore, oreAfter) => after > before && oreAfter > oreBefore);
            Stroke(UltraTerraformingContext.Mode.Smooth, -5, (before, after, oreBefore, oreAfter) => after != before);
            Stroke(UltraTerraformingContext.Mode.AddVolume, 9, (before, after, oreBefore, oreAfter) => after > before);
            Stroke(UltraTerraformingContext.Mode.Flat, 9, (before, after, oreBefore, oreAfter) => after < before);
        });
    }
}
