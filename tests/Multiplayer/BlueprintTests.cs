using System;
using System.Collections.Generic;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class BlueprintTests
{
    // The master serves one client: what it dispatches lands in the connection's queue, as the play scene's
    // server dispatcher fills it.
    internal static ServerToClientConnection ServeOneClient(Player player = null)
    {
        var queue = new Queue<WorldUpdate>();
        var connection = new ServerToClientConnection(null, default(ServerToClientConnectionId), "p", null, queue, DateTime.UtcNow, null, null)
            { Player = player, ReceiveWorldUpdates = true };
        WorldUpdateDispatcher.ClearDispatchers();
        WorldUpdateDispatcher.PushCurrent(new ServerWorldUpdateDispatcher { Connections = new List<ServerToClientConnection> { connection } });
        return connection;
    }

    // The server writes a client's queued updates as one batch; the client applies the batch to its own world.
    internal static void SendToClient(Queue<WorldUpdate> queue, WorldData clientWorld)
    {
        var batch = new BinarySerializer();
        while (queue.Count > 0) queue.Dequeue().Write(batch);
        var master = g.GameState;
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), clientWorld);
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            int position = 0;
            ClientGameState.ProcessRemoteWorldUpdateBatch(null, new ArraySegment<byte>(batch.Bytes), ref position);
        }
        finally
        {
            g.GameState = master;
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
        }
    }

    // A structure blueprint recorded on the master appears in each client's world with its pieces and energy wiring,
    // and leaves it when the master removes it.
    [Fact]
    public void BlueprintAddedOnTheMasterReachesTheClientsWorldAndLeavesIt()
    {
        var queue = ServeOneClient().WorldUpdates;
        try
        {
            var masterWorld = new WorldData(new YlandSettings());
            var clientWorld = new WorldData(new YlandSettings());
            masterWorld._SetReplicationCounters(1); // as StartUp sets the master's world
            var blueprint = new StructureBlueprint { Name = "Hut" };
            blueprint.StructurePieces.Add(new StructurePiece(new AssetID(5), 1, 2, 3, 4));
            blueprint.StructurePieces.Add(new StructurePiece(new AssetID(6), 1, 3, 3));
            blueprint.EnergyConnections.Add(new BlueprintEnergyConnection { structurePiece1Id = 0, portId1 = 1, structurePiece2Id = 1, portId2 = 2 });

            blueprint.AddToWorld(masterWorld);
            SendToClient(queue, clientWorld);

            var copy = clientWorld.GetBlueprint(blueprint.Uid);
            Assert.Equal("Hut", copy.Name);
            Assert.Equal(2, copy.StructurePieces.Count);
            var piece = copy.StructurePieces[0];
            Assert.Equal((new AssetID(5), 1, 2, 3, 4), (piece.ItemID, (int)piece.PosX, (int)piece.PosY, (int)piece.PosZ, (int)piece.RotID));
            Assert.Equal(blueprint.EnergyConnections, copy.EnergyConnections);

            blueprint.RemoveFromWorld();
            SendToClient(queue, clientWorld);
            Assert.Null(clientWorld.GetBlueprint(blueprint.Uid));
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
        }
    }
}
