using TerrainEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class SavedDataStepTests
{
    // A block generated anew, then the saved-data step (added by WorldEngineStarter after the procedural steps) lays the
    // edits a save kept for it over the generated ground: the half-dug voxel stays half dug, the rest is as generated.
    [Fact]
    public void SavedDataStepLaysTheKeptEditsOverTheGeneratedGround()
    {
        var block = new TerrainDatas();
        block.Init(TerrainInformation.Instance, new VectorI3(0, 0, 0));
        var kept = new WorldBlockData(new WorldData(new YlandSettings()), new VectorI3(0, 0, 0));
        block.SetWorldBlockData(kept);
        for (int x = 0; x < 2; x++)
            block.SetByteAndFloat(x, 2, 3, 2, 1f);
        var edits = new WorldChunkTerrainData();
        edits.GetOrAllocateDelta(1)[TerrainInformation.VoxelIdFromChunkLocalCoord(1, 2, 3)] = new ByteData(2, 64);
        kept._voxelData[TerrainInformation.ChunkIdFromChunkCoord(0, 0, 0)] = edits;

        ApplySavedDataGenerationStep.ApplySavedData(block, new TaskThread());

        Assert.Equal(1f, block.GetFloat(0, 2, 3), 2);
        Assert.Equal(0.5f, block.GetFloat(1, 2, 3), 2);
        Assert.Equal(2, block.GetByte(1, 2, 3));
    }
}
