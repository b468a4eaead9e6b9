using System;
using System.Collections.Generic;
using ylands;
using ylands.mp;
using ylands.persistence;
using Xunit;

public class WorldUpdateBusTests
{
    [Fact]
    public void HotbarSlotChangeReachesTheClientAsTheMasterSentIt()
    {
        // Master side: the update is fired through the server dispatcher into a client's queue.
        var queue = new Queue<WorldUpdate>();
        var connection = new ServerToClientConnection(null, default(ServerToClientConnectionId), "other", null, queue, DateTime.UtcNow, null, null)
        {
            ReceiveWorldUpdates = true
        };
        WorldUpdateDispatcher.ClearDispatchers();
        WorldUpdateDispatcher.PushCurrent(new ServerWorldUpdateDispatcher { Connections = new List<ServerToClientConnection> { connection } });
        try
        {
            // An item leaving the player clears the hotbar slot that held it.
            var player = new Player();
            var item = new Item();
            player._hotbarSlots[5] = new HotbarSlotData(item);
            player._ClearFromHotbar(item);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
        }

        // The server pump writes the queue; the client reads each update back from the bytes.
        var sent = new BinarySerializer();
        Assert.Single(queue).Write(sent);
        var received = Message.Read(new BinaryDeserializer(sent.Bytes, 0));

        // What the client holds is what the master sent: written again, it gives the same bytes.
        var again = new BinarySerializer();
        received.Write(again);
        Assert.Equal(sent.Bytes, again.Bytes);
    }
}
