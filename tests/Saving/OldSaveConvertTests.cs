using TerrainEngine;
using ylands;
using Xunit;

public class OldSaveConvertTests
{
    // A save from the old grid (8 voxels a chunk, its sea at 6 m) loads onto the current one: each edited voxel is
    // written again into the block, chunk and voxel of the new grid, moved down by the old sea level, and the save's
    // settings now name the new grid with the sea at 0.
    [Fact]
    public void SaveOnTheOldGridLoadsItsTerrainEditsOntoTheNewGrid()
    {
        var settings = new YlandSettings { mVoxelsInChunk = new VectorI3(8, 8, 8), mChunksInBlock = new VectorI3(8, 8, 8), mSeaWaterLevel = 6 };
        var world = new WorldData(settings);
        // Old chunk 64 = (1,0,0) of block (0,0,0), voxel 147 = (2,2,3) in it (z fastest): voxel (10,2,3) of the world.
        var edit = new WorldChunkTerrainData();
        edit.GetOrAllocateDelta(1).Set(147, new ByteData { Type = 5, Volume = 200 });
        world.GetBlockData(new VectorI3(0, 0, 0), true)._voxelData.Set(64, edit);
        var save = new YlandSaveData();
        save.SerializeWorldAndSettings(world, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
        var old = new YlandSaveData();
        old.FromBytes(save.ToBytes());

        var loaded = old.LoadWorld(ObjectSerializationFlags.SaveLoad, false);

        // 6 m down is 8 voxels: (10,-6,3), in block (0,-1,0) of 128 voxels a side at (10,122,3): chunk (0,7,0) = 56,
        // voxel (10,10,3) in it = 3 + 10 * 16 + 10 * 256.
        WorldChunkTerrainData chunk;
        ByteData voxel;
        Assert.True(loaded.GetBlockData(new VectorI3(0, -1, 0), false)._voxelData.TryGetValue(56, out chunk));
        Assert.True(chunk.Delta.TryGetValue(2723, out voxel));
        Assert.Equal(5, voxel.Type);
        Assert.Equal(200, voxel.Volume);
        Assert.Null(loaded.GetBlockData(new VectorI3(0, 0, 0), false));
        Assert.Equal(new VectorI3(16, 16, 16), old.LoadSettings().mVoxelsInChunk);
        Assert.Equal(0, old.LoadSettings().mSeaWaterLevel);
    }
}
