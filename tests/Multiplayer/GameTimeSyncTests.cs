using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class GameTimeSyncTests
{
    // The master's frame (UpdateLoop -> WorldSimulation.Simulate) sends its clocks to the clients at most once in 10
    // real seconds; a client that reads the update from its batch takes the master's game time, scale and real time.
    [Fact]
    public void MasterSendsItsClocksOnceInTenSecondsAndTheClientTakesThem()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var queue = new Queue<WorldUpdate>();
            Server.Instance.Connections.Add(new ServerToClientConnection(null, default(ServerToClientConnectionId), "c", null, queue, DateTime.UtcNow, null, null) { ReceiveWorldUpdates = true });
            g.World.GameTimeScale = 12f;
            // The first sync goes out once the engine's real clock has passed 10 s.
            while (Time.realtimeSinceStartup <= 10.5f)
                System.Threading.Thread.Sleep(50);
            EngineLoop.Step(0.1f);
            EngineLoop.Step(0.1f);

            var sync = Assert.Single(queue.OfType<WuSyncGameTime>());
            var sent = new BinarySerializer();
            sync.Write(sent);
            var master = g.GameState;
            var client = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), client);
            int position = 0;
            ClientGameState.ProcessRemoteWorldUpdateBatch(null, new ArraySegment<byte>(sent.Bytes), ref position);
            g.GameState = master;

            Assert.Equal(sync.GameSeconds, client.GameTimeSeconds);
            Assert.True(client.GameTimeSeconds > 0f);
            Assert.Equal(12f, client.GameTimeScale);
            Assert.Equal(sync.RealSeconds, client.RealTimeSeconds);
            Assert.True(client.RealTimeSeconds > 0f);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
