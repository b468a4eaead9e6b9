using System;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;

// The random encounter that ships: the map generator places it on a new yland and the encounter
// generation step writes its blueprint's voxels into the block that holds it.
[Collection("Engine")]
public class RandomEncounterTests
{
    [Fact]
    public void GeneratingTheEncounterBlockRaisesTheBlueprintsVoxels()
    {
        RandomEncounterOccurance encounter = null;
        WorldGenTests.WithGeneratedBlocks(Guid.NewGuid(), settings =>
        {
            encounter = Assert.Single(settings.mRandomEncounters);
            return new[] { settings.GetBlockFromWorldPosition(encounter.Position) };
        }, (settings, engine) =>
        {
            // The step stores the ground point it built on; the voxel above that point was air
            // and is now the blueprint's stone.
            TerrainBlock block = engine.GetBlockFromWorldPosition(encounter.RealWorldPosition);
            VectorI3 above = block.GetVoxelFromWorldPosition(encounter.RealWorldPosition) + new VectorI3(0, 1, 0);
            Assert.Equal(1, (int)block.GetByte(above.x, above.y, above.z));
            Assert.True(block.GetFloat(above.x, above.y, above.z) >= 0.5f);
        });
    }
}
