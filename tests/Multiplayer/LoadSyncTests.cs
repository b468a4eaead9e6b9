using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using Xunit;

[Collection("Engine")]
public class LoadSyncTests
{
    // A player moved far away on the master: the sync goes to that player's client only, naming its player, and the
    // client's area of interest follows that player while the world around it loads; the move is done only once
    // both sides have loaded.
    [Fact]
    public void LongMoveSendsTheSyncToThePlayersClientWhichFollowsItsPlayer()
    {
        // The configuration is read as at start.
        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sync-" + Guid.NewGuid().ToString("N"));
        typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var host = new GameObject("Systems");
        // The play scene adds this system (StartUp.AddSystem).
        ((IOrderlyInitialized)host.AddComponent(typeof(g).Assembly.GetType("ylands.YlandSceneCoroutineHost"))).OIAwake();
        var server = new GameObject("Server").AddComponent<Server>();
        try
        {
            ControlCommandTests.InPlay(player =>
            {
                server.SetGameState(g.GameState);
                var queue = new Queue<WorldUpdate>();
                var connection = new ServerToClientConnection(server, default(ServerToClientConnectionId), "p", null, queue, DateTime.UtcNow, null, null)
                    { Player = player, ReceiveWorldUpdates = true };
                connection.AreaOfInterest = new PlayerAreaOfInterest(player, player.World.TerrainInfo, player.World.Settings);
                var other = new Queue<WorldUpdate>();
                var others = new ServerToClientConnection(server, default(ServerToClientConnectionId), "o", null, other, DateTime.UtcNow, null, null)
                    { Player = new Player(), ReceiveWorldUpdates = true };
                WorldUpdateDispatcher.PushCurrent(new ServerWorldUpdateDispatcher { Connections = new List<ServerToClientConnection> { connection, others } });
                player.ControllingConnection = connection;
                bool moved = false;

                player.DoMaybeLongMove(new Vector3(500, 0, 0), () => moved = true);

                Assert.False(moved);
                Assert.DoesNotContain(other, wu => wu is WuSynchronizeLoadState);
                var sync = Assert.Single(queue, wu => wu is WuSynchronizeLoadState);
                // The client reads the sync from the bytes the server sends.
                var sent = new BinarySerializer();
                sync.Write(sent);
                int position = 0;
                ClientGameState.ProcessRemoteWorldUpdateBatch(g.LocalState, new ArraySegment<byte>(sent.Bytes), ref position);
                Assert.Same(player, g.LocalState.Locus.Target);
            });
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(server.gameObject);
            UnityEngine.Object.DestroyImmediate(host);
        }
    }

    // An update the client can't read (a type code it doesn't know) ends its batch: the batch is read to its end and
    // so leaves the queue, instead of being read again from the same update on every call.
    [Fact]
    public void UnreadableUpdateEndsItsBatch()
    {
        int position = 0;

        Assert.True(ClientGameState.ProcessRemoteWorldUpdateBatch(null, new ArraySegment<byte>(new byte[] { 255, 0 }), ref position));
        Assert.Equal(2, position);
    }
}
