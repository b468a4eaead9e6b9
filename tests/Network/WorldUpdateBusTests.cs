using System;
using System.Collections.Generic;
using ylands;
using ylands.mp;
using ylands.persistence;
using Xunit;

[Collection("Engine")]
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

    // A stack leaving a player's inventory: the client learns how many items left and why, which its item-change
    // panel shows (or hides, for moves inside the inventory).
    [Fact]
    public void InventoryRemovalReachesTheClientWithItsCountAndCause()
    {
        ControlCommandTests.InPlay(player =>
        {
            var fibres = player.AddItem(g.DB.GetItem(new AssetID(2701)), 6, InventoryChangeCause.CRAFT, true);
            var queue = BlueprintTests.ServeOneClient(player).WorldUpdates;

            WuInventoryRemove.Fire(player, player.Inventory.IndexOf(fibres), InventoryChangeCause.CONTAINER_INTERACTION);

            var sent = new BinarySerializer();
            Assert.Single(queue, wu => wu is WuInventoryRemove).Write(sent);
            var received = Assert.IsType<WuInventoryRemove>(Message.Read(new BinaryDeserializer(sent.Bytes, 0)));
            Assert.Equal(6, received.ItemCountBeforeRemoval);
            Assert.Equal(InventoryChangeCause.CONTAINER_INTERACTION, received.Cause);
        });
    }
}
