using System;
using System.Linq;
using TerrainEngine;
using Xunit;
using ylands;
using ylands.persistence;

// A terrain edit replicated as a world update: the master's modification interface flushes the edit and sends it to
// the clients as a WuTerrainChange; a client that receives it (its world-update batch read as the client reads it)
// writes it into its terrain at its next flush, and the change then goes back to its pool.
[Collection("Engine")]
public class TerrainChangeTests
{
    [Fact]
    public void EditOnTheMasterIsSentAsATerrainChangeThatChangesTheClientsTerrain()
    {
        WorldEngine engine = null;
        var client = typeof(CGameModeManager).GetProperty("IsClient");
        var pool = (System.Collections.IList)typeof(PooledWorldUpdateBase<WuTerrainChange>)
            .GetField("_pool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        try
        {
            engine = TerrainEditTests.World();
            var queue = BlueprintTests.ServeOneClient().WorldUpdates;
            TerrainBlock block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));
            const int x = 40, y = TerrainEditTests.GroundTop, z = 40;

            using (var dig = DirectTerrainModificationSource.New_RemoveVolume(block, null))
                dig.Add(x, y, z, 1f);
            TerrainEditTests.Frames(() => queue.OfType<WuTerrainChange>().Any());
            var sent = new BinarySerializer();
            queue.OfType<WuTerrainChange>().Single().Write(sent);
            float dug = block.GetFloat(x, y, z);
            Assert.True(dug < 0.5f);

            // The same terrain on a client, as it was before the edit.
            block.Voxels.SetByteAndFloat(x, y, z, TerrainEditTests.Ground, 1f);
            client.SetValue(null, true);
            var pooled = pool.Cast<object>().ToList();
            int position = 0;
            ClientGameState.ProcessRemoteWorldUpdateBatch(null, new ArraySegment<byte>(sent.Bytes), ref position);
            TerrainEditTests.Frames(() => block.GetFloat(x, y, z) < 0.5f);

            Assert.Equal(dug, block.GetFloat(x, y, z), 2);
            Assert.Contains(pool.Cast<object>(), wu => !pooled.Contains(wu));
        }
        finally
        {
            client.SetValue(null, false);
            WorldUpdateDispatcher.ClearDispatchers();
            TerrainEditTests.CleanUp(engine);
        }
    }
}
