using System;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using ylands;
using ylands.mp;
using Xunit;
using MonitoredServer = ylands.ServerMonitor.Server;

// The monitor's messages to a dedicated server's bridge besides promote (ServerMonitorLinkTests), over the link as
// the two programs make it, here in one process.
[Collection("Engine")]
public class ServerMonitorMessageTests
{
    // On connecting the monitor names the server; a command without a case of its own runs as the console command
    // of its name and values, each reply going back into the server's log; demote finds its player by account, and
    // a kick of a player who has left (the monitor's list is older than the game) does nothing, the next commands run.
    [Fact]
    public void MonitorNamesTheServerAndItsCommandsChangeTheHostedGame()
    {
        FieldInfo dedicated = typeof(g).GetField("_isDedicatedServer", BindingFlags.NonPublic | BindingFlags.Static);
        int port = 44000 + new System.Random().Next(1000) * 2;
        Commandline.Set(new[] { "-localport:" + port, "-remoteport:" + (port + 1) });
        var monitor = new GameObject("NetworkManager").AddComponent<quarero.ServerMonitor.NetworkManager>();
        var server = new MonitoredServer("Cove", (ushort)port, (ushort)(port + 1));
        quarero.ServerMonitor.NetworkManager.Servers.Add(server);
        var bridge = new GameObject("ServerMonitorBridge").AddComponent<ServerMonitorBridge>();
        Func<Func<bool>, bool> frames = done =>
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                EngineLoop.Step(0.5f);
                Thread.Sleep(20);
            }
            return done();
        };
        try
        {
            using (var session = new ConsoleCommandTests.Session())
            {
                session.Type("/promote Bob");
                dedicated.SetValue(null, true);
                bridge.StartDedicatedServer();
                Assert.True(frames(() => ServerMonitorBridge.ServerName == "Cove"));

                var message = new ServerMonitorMessage();
                message.AddCommand("kick").AddParameter("selrovelid", "id-Gone");
                message.AddCommand("maxplayers").AddValue("3");
                message.AddCommand("password").AddValue("reef");
                message.AddCommand("demote").AddParameter("selrovelid", session.Bob.SelrovelID);
                server.SendMessage(message);

                Assert.True(frames(() => server.ServerLogs.Contains("Player Bob has been demoted.")));
                Assert.Contains("Max players changed to 3.", server.ServerLogs);
                Assert.Contains("Password changed.", server.ServerLogs);
                Assert.Equal(3, g.GameState.Settings.mMaxConcurrentPlayers);
                Assert.Equal("reef", g.GameState.Settings.mMpPassword);
                Assert.Equal(0f, PlayerPrivilege.Get(session.Bob));
            }
        }
        finally
        {
            dedicated.SetValue(null, false);
            ServerMonitorBridge.ServerName = null;
            Commandline.Set(new string[0]);
            NetworkTransport.RemoveHost(ServerMonitorBridge.HostId);
            server.ClearConnection();
            quarero.ServerMonitor.NetworkManager.Servers.Clear();
            UnityEngine.Object.DestroyImmediate(bridge.gameObject);
            UnityEngine.Object.DestroyImmediate(monitor.gameObject);
        }
    }
}
