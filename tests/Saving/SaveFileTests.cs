/*
 * Each test builds a world, writes it into a YlandSaveData, turns that into bytes and reads them
 * into a new save, then loads from that. The first checks settings, game time, a voxel edit, the
 * water depth map and the scenario; the second corrupts the world's format version; the third
 * saves an item lying in the world.
 */
using System;
using System.Linq;
using TerrainEngine;
using UnityEngine;
using ylands;
using Xunit;

public class SaveFileTests
{
    [Fact]
    public void SavedGameLoadsBackItsWorldSettingsWaterMapAndScenario()
    {
        // On the current grid, as CMapGenerator.CreateSettings makes a new world.
        var settings = new YlandSettings { mName = "Gull Rock", mSeed = "42",
            mVoxelsInChunk = new VectorI3(16, 16, 16), mChunksInBlock = new VectorI3(8, 8, 8) };
        var world = new WorldData(settings);
        world.GameTimeSeconds = 5400f;
        world.GameTimeScale = 12f;
        // A terrain edit: one changed voxel in chunk 3 of a block.
        var edit = new WorldChunkTerrainData();
        // One voxel, index 77, with type 5 and volume 200; the same indices are looked up after
        // loading.
        edit.GetOrAllocateDelta(1).Set(77, new ByteData { Type = 5, Volume = 200 });
        // The true argument creates block (1,0,2) so the chunk can be stored in it.
        world.GetBlockData(new VectorI3(1, 0, 2), true)._voxelData.Set(3, edit);
        var scenario = new ScenarioSaveData();
        scenario.SerializeScenarioSettings(new ScenarioSettings { Name = "Bay" });

        var save = new YlandSaveData();
        save.StoreScenario(scenario);
        save.SerializeWorldAndSettings(world, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
        // Three map bytes with a world position and size, each compared after loading.
        save.SetWaterDepthMapData(new ArraySegment<byte>(new byte[] { 9, 8, 7 }), new Vector2(-64, 32), new Vector2(128, 256));

        var loaded = new YlandSaveData();
        // A new save object, so everything checked below has come through the bytes.
        loaded.FromBytes(save.ToBytes());
        var loadedWorld = loaded.LoadWorld(ObjectSerializationFlags.SaveLoad, false);

        Assert.Equal("Gull Rock", loaded.LoadSettings().mName);
        Assert.Equal("42", loaded.LoadSettings().mSeed);
        Assert.Equal(5400f, loadedWorld.GameTimeSeconds);
        Assert.Equal(12f, loadedWorld.GameTimeScale);
        WorldChunkTerrainData chunk;
        ByteData voxel;
        Assert.True(loadedWorld.GetBlockData(new VectorI3(1, 0, 2), false)._voxelData.TryGetValue(3, out chunk));
        Assert.True(chunk.Delta.TryGetValue(77, out voxel));
        Assert.Equal(5, voxel.Type);
        Assert.Equal(200, voxel.Volume);
        Assert.Equal(new byte[] { 9, 8, 7 }, loaded.WaterDepthMapBytes.ToArray());
        Assert.Equal(new Vector2(-64, 32), loaded.mWaterDepthMapWorldPos);
        Assert.Equal(new Vector2(128, 256), loaded.mWaterDepthMapWorldSize);
        Assert.Equal("Bay", loaded.LoadScenario().LoadScenarioSettings().Name);
    }

    // A save whose world a newer version of the game wrote can't be read: it loads as an empty world and counts as
    // failed, so the game backs the save up before play writes over it.
    [Fact]
    public void SaveWhoseWorldCannotBeReadCountsAsFailed()
    {
        var settings = new YlandSettings { mName = "Gull Rock", mVoxelsInChunk = new VectorI3(16, 16, 16), mChunksInBlock = new VectorI3(8, 8, 8) };
        var world = new WorldData(settings);
        world.GameTimeSeconds = 5400f;
        var save = new YlandSaveData();
        save.SerializeWorldAndSettings(world, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
        // The world's own bytes, written again so their first four can be replaced by the next
        // format version than the one this build reads.
        byte[] bytes = world.ToBytes(new ObjectWriteContext(ObjectSerializationFlags.SaveLoad));
        Array.Copy(BitConverter.GetBytes(WorldData.BinaryFormatVersion + 1), bytes, 4);
        // Swaps only the world segment; the settings written above stay readable.
        save.GetWorldSegment().SetUncompressedBytes(bytes.MakeSegment());

        var loaded = new YlandSaveData();
        loaded.FromBytes(save.ToBytes());
        // Collects the load's error count, which is the failure the game acts on.
        var info = new WorldData.DeserializationInfo();
        var loadedWorld = loaded.LoadWorld(ObjectSerializationFlags.SaveLoad, false, info);

        // 5400 missing shows the world came back empty rather than partly read.
        Assert.NotEqual(5400f, loadedWorld.GameTimeSeconds);
        Assert.True(info.nErrors > 0);
    }

    // An item lying in the world is saved in its block with the module map and comes back the same object.
    [Fact]
    public void SavedGameLoadsBackTheItemsLyingInTheWorld()
    {
        // Item asset 120 stacks up to 10, so the count of 7 fits one stack.
        string definitions = DefinitionsTests.LoadWithEntity(120, "COIL",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        // Adding the item to the world goes through an empty dispatcher, so no world update is
        // queued anywhere; the old one is put back in the finally block.
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            var settings = new YlandSettings { mVoxelsInChunk = new VectorI3(16, 16, 16), mChunksInBlock = new VectorI3(8, 8, 8) };
            var world = new WorldData(settings);
            var coil = Item.Create(g.DB.GetItem(new AssetID(120)), 7);
            coil.Object.AddToWorld(world, null);

            var save = new YlandSaveData();
            save.SerializeWorldAndSettings(world, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
            var loaded = new YlandSaveData();
            loaded.FromBytes(save.ToBytes());
            // The item is looked up by the uid it had before saving.
            var loadedCoil = loaded.LoadWorld(ObjectSerializationFlags.SaveLoad, false).GetItem(coil.Uid);

            Assert.Equal(7, loadedCoil.Count);
            // Same object, not an equal copy: the loaded item takes its prototype from the loaded
            // definitions.
            Assert.Same(coil.Prototype, loadedCoil.Prototype);
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
