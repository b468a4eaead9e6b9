/*
 * Checks that an entity survives its two binary paths. The first is the save-load record written
 * and read back on its own. The second is the creation update the master queues for a client when
 * the entity enters its world. Both tests load a test entity definition and remove it in finally.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;
using ylands.persistence;

[Collection("Engine")]
public class EntityFormatTests
{
    [Fact]
    public void EntityComesBackFromItsBinaryRecordAsTheSameObject()
    {
        string definitions = DefinitionsTests.LoadWithEntity(100, "CRATE");
        try
        {
            var crate = g.DB.GetEntity(new AssetID(100));
            var entity = Entity.Create(crate, new Vector3(1, 2, 3), Quaternion.identity, crate.WorldPrefabs[0], name: "box");

            var record = new BinarySerializer();
            entity.SerializeToBinary(record, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad));
            // Read with the same SaveLoad flags it was written with.
            var read = Entity.Deserialize(new BinaryDeserializer(record.Bytes), new ObjectReadContext(ObjectSerializationFlags.SaveLoad, null));

            Assert.Same(crate, read.Prototype);
            Assert.Equal(entity.Position, read.Position);
            Assert.Equal("box", read.Name);
            Assert.Equal(entity.Prefab, read.Prefab);
        }
        finally
        {
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    [Fact]
    public void AnEntityAddedOnTheMasterArrivesInTheClientsWorldWithItsReplicatedState()
    {
        string definitions = DefinitionsTests.LoadWithEntity(106, "CRATE3", "", "<MaxHP>50</MaxHP>");
        var queue = new Queue<WorldUpdate>();
        // The queue collects every update the server dispatcher sends to this one client.
        var connection = new ServerToClientConnection(null, default(ServerToClientConnectionId), "client", null, queue, DateTime.UtcNow, null, null) { ReceiveWorldUpdates = true };
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        WorldUpdateDispatcher.CurrentDispatcher = new ServerWorldUpdateDispatcher { Connections = new List<ServerToClientConnection> { connection } };
        try
        {
            var crate = g.DB.GetEntity(new AssetID(106));
            // The master's world, which replicates its entities as StartUp sets it up.
            g.GameState = new GameState();
            // Set as StartUp sets the master's world; the single WuEntityCreate asserted below
            // comes from this world.
            g.World._SetReplicationCounters(1);
            var sent = Entity.Create(crate, new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), crate.WorldPrefabs[0], name: "box");
            // HP is set before AddToWorld, so the value must travel inside the creation update
            // itself.
            sent.HP = 20;
            sent.AddToWorld(g.World, null);
            var wire = new BinarySerializer();
            var created = Assert.Single(queue);
            Assert.Equal("WuEntityCreate", created.GetType().Name);
            created.Write(wire);

            // The client's world.
            g.GameState = new GameState();
            // By now g.World is a fresh client world, so the entity can only come from the update
            // read back here.
            var update = (WorldUpdate)Message.Read(new BinaryDeserializer(wire.Bytes));
            update.UpdateClientState(null);

            var received = g.World.GetEntity(sent.Uid);
            Assert.Same(crate, received.Prototype);
            Assert.Equal(sent.Position, received.Position);
            // Rotation is compared as Euler y to 3 decimal places, since the quaternion round trip
            // can drift slightly.
            Assert.Equal(90f, received.EulerAngles.y, 3);
            Assert.Equal(20, received.HP);
            Assert.Equal("box", received.Name);
        }
        finally
        {
            // The previous dispatcher is restored and the game state dropped, so that later tests
            // in the Engine collection see neither.
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
