using System.Collections.Generic;
using System.Linq;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;

namespace Game.Tests.World
{
    // The entity processor as WorldEngineStarter joins it to a newly generated yland hosted for play: what a terrain
    // edit that the modification interface flushes does besides changing the ground.
    [Collection("Engine")]
    public class EntityProcessorTests
    {
        // Half the ground voxel under the player dug away (the removal batch of YDigAction, with the player as the digger)
        // is kept in the world's block data, which a save writes, and the ground's loot (here an arrow for each voxel
        // dug, which the processor reads from the voxels when the world starts) drops by the digger.
        [Fact]
        public void ADigIsKeptForTheSaveAndDropsTheGroundsLootByTheDigger()
        {
            var kept = new Dictionary<Voxel, VoxelLoot[]>();
            try
            {
                PlaySceneTests.PlayFromMainMenu(new string[0], () =>
                {
                    foreach (Voxel voxel in g.DB.Voxels)
                    {
                        kept[voxel] = voxel.Loot;
                        voxel.Loot = new[] { new VoxelLoot { Loot = g.DB.GetItem(new AssetID(1503)), ProbabilityPerVoxel = 10f, MinStack = 1 } };
                    }
                    PlaySceneTests.HostNewYland();
                }, () =>
                {
                    for (int i = 0; i < 400 && g.Player.Motion.Type != MotionType.WALK; i++)
                        EngineLoop.Step(0.05f);
                    TerrainBlock block = g.Player.ResidentTerrainBlock;
                    VectorI3 v = block.GetVoxelFromWorldPosition(g.Player.Position);
                    while (v.y > 0 && block.GetFloat(v.x, v.y, v.z) < 0.99f)
                        v.y--;
                    var arrow = g.DB.GetEntity(new AssetID(1503));
                    System.Func<Entity[]> arrows = () => g.World._entities.Values.Where(e => e.Prototype == arrow).ToArray();
                    Entity[] before = arrows();
                    float full = block.GetFloat(v.x, v.y, v.z);

                    using (var dig = DirectTerrainModificationSource.New_RemoveVolume(block, g.Player))
                        dig.Add(v.x, v.y, v.z, 0.5f);
                    for (int i = 0; i < 100 && arrows().Length == before.Length; i++)
                        EngineLoop.Step(0.05f);

                    Assert.InRange(block.GetFloat(v.x, v.y, v.z), full - 0.51f, full - 0.48f);
                    VectorI3 chunk = TerrainInformation.ChunkCoordFromVoxelCoord(v.x, v.y, v.z);
                    VectorI3 local = TerrainInformation.ChunkLocalFromBlockLocalVoxel(v.x, v.y, v.z);
                    WorldChunkTerrainData edits;
                    ByteData edited;
                    Assert.True(g.World.GetBlockData(block.Coordinates, false)._voxelData.TryGetValue(TerrainInformation.ChunkIdFromChunkCoord(chunk.x, chunk.y, chunk.z), out edits));
                    Assert.True(edits.Delta.TryGetValue(TerrainInformation.VoxelIdFromChunkLocalCoord(local.x, local.y, local.z), out edited));
                    Assert.Equal(block.GetByte(v.x, v.y, v.z), edited.Type);
                    Assert.Equal(block.GetFloat(v.x, v.y, v.z), edited.Volume / 127.5f, 2);
                    Entity dropped = Assert.Single(arrows().Except(before));
                    Assert.True(Vector3.Distance(dropped.Position, g.Player.Position) < 2f);

                    // The rest of the voxel dug away empties it: a target standing on it is settled a moment later (the
                    // flusher hands it to WuSettleStaticEntity) and comes down to the ground left below.
                    var target = g.DB.GetEntity(new AssetID(1501));
                    Vector3 top = block.Information.GetVoxelWorldPosition(block.Coordinates, v.x, v.y, v.z);
                    Entity standing = Entity.Create(target, top, Quaternion.identity, target.WorldPrefabs[0]);
                    g.SpawnStaticEntity(new SpawnJob(standing) { DoNotElevateInitPosition = true }, true);
                    if (standing.GO == null)
                        standing.UAssignGO();
                    using (var dig = DirectTerrainModificationSource.New_RemoveVolume(block, g.Player))
                        dig.Add(v.x, v.y, v.z, 1f);
                    for (int i = 0; i < 100 && standing.Position.y > top.y - 0.1f; i++)
                        EngineLoop.Step(0.05f);
                    Assert.True(standing.Position.y < top.y - 0.1f);
                });
            }
            finally
            {
                foreach (var pair in kept)
                    pair.Key.Loot = pair.Value;
            }
        }
    }
}
