/*
 * Runs the server monitor and a dedicated server's bridge in one process over a local link. The
 * bridge reports the library's scenario and the game played from it to the monitor. A promote
 * command sent as a monitor message then comes back in the server's log and is written to
 * admins.txt. RunFramesUntil drives the engine loop between checks. The finally block undoes the
 * dedicated flag, the command line, the network host and the created objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using ylands;
using ylands.mp;
using ylands.persistence;
using Xunit;
using MonitoredServer = ylands.ServerMonitor.Server;

[Collection("Engine")]
public class ServerMonitorLinkTests
{
    /// <summary>
    /// Steps at most 100 frames of 0.5 s each, with 20 ms sleeps, and stops early once done is
    /// true. The last call is returned, so a success in the final frame still counts.
    /// </summary>
    static bool RunFramesUntil(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++)
        {
            EngineLoop.Step(0.5f);
            Thread.Sleep(20);
        }
        return done();
    }

    // On connecting the dedicated server's bridge sends its games to the monitor; the monitor's admin button sends
    // a JSON command, the bridge runs it as the console command and sends the reply back into the server's log.
    [Fact]
    public void MonitorPromoteRunsAsConsoleCommandOnDedicatedServer()
    {
        FieldInfo dedicated = typeof(g).GetField("_isDedicatedServer", BindingFlags.NonPublic | BindingFlags.Static);
        // Next(2000) gives 0..1999, so the local port is 41000..42999 and the remote port one
        // above, up to 43000.
        int port = 41000 + new System.Random().Next(2000);
        // The bridge takes its ports from this command line; the monitor's server entry is given
        // the same two numbers in the same order.
        Commandline.Set(new[] { "-localport:" + port, "-remoteport:" + (port + 1) });
        var monitor = new GameObject("NetworkManager").AddComponent<quarero.ServerMonitor.NetworkManager>();
        var server = new MonitoredServer("Link", (ushort)port, (ushort)(port + 1));
        quarero.ServerMonitor.NetworkManager.Servers.Add(server);
        ServerMonitorBridge bridge = null;
        try
        {
            using (var session = new ConsoleCommandTests.Session())
            {
                // The private dedicated-server flag is set by reflection inside the session and
                // cleared in finally.
                dedicated.SetValue(null, true);
                // The library the bridge lists: a scenario and a game played from it.
                YSaveManager.Instance.InitSaves(true);
                var scenario = new ScenarioSaveData();
                scenario.SerializeScenarioSettings(new ScenarioSettings { Guid = Guid.NewGuid(), Name = "Reef" });
                YSaveManager.Instance.RegisterNewScenarioData(scenario);
                var game = new YlandSaveData();
                // The game's mScenarioGuid points at the scenario just registered, so the bridge
                // lists Gull Rock under Reef.
                game.SerializeWorldAndSettings(new WorldData(new YlandSettings { mName = "Gull Rock", mScenarioGuid = scenario.LoadScenarioSettings().Guid }),
                    new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
                YSaveManager.Instance.RegisterNewSaveData(game);

                bridge = new GameObject("ServerMonitorBridge").AddComponent<ServerMonitorBridge>();
                bridge.StartDedicatedServer();
                // Waits until the bridge's first report has filled the monitor's dictionary.
                Assert.True(RunFramesUntil(() => server.ScenarioSavesDictionary.Count > 0));
                var listed = server.ScenarioSavesDictionary.Single(x => x.Key.Name == "Reef");
                Assert.Equal("Reef", listed.Key.Name);
                Assert.Equal("Gull Rock", listed.Value.Single().Name);
                Assert.Equal("Link", ServerMonitorBridge.ServerName);

                var message = new ServerMonitorMessage();
                // The player is named by account id, taken from the session's Bob.
                message.AddCommand("promote").AddParameter("selrovelid", session.Bob.SelrovelID);
                server.SendMessage(message);

                Assert.True(RunFramesUntil(() => server.ServerLogs.Contains("Player Bob has been promoted to admin.")));
                // admins.txt under the save root holds one line for Bob, with his name and account
                // id.
                Assert.Equal(new[] { "Bob (id-Bob)" }, File.ReadAllLines(YSaveManager.RootSaveFolder + "/admins.txt"));
            }
        }
        finally
        {
            dedicated.SetValue(null, false);
            // The library is read again from disk after the test.
            YSaveManager.Instance.InitSaves(true);
            ServerMonitorBridge.ServerName = null;
            Commandline.Set(new string[0]);
            NetworkTransport.RemoveHost(ServerMonitorBridge.HostId);
            server.ClearConnection();
            quarero.ServerMonitor.NetworkManager.Servers.Clear();
            if (bridge != null) UnityEngine.Object.DestroyImmediate(bridge.gameObject);
            UnityEngine.Object.DestroyImmediate(monitor.gameObject);
        }
    }
}
