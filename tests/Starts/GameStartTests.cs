using System.IO;
using System.Reflection;
using Base.GarleVex;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;

namespace Game.Tests.Starts
{
    [Collection("Engine")]
    public class GameStartTests
    {
        // Behind the gate: the main menu built with -dedicatedserver starts the bridge to the server monitor.
        [Fact]
        public void MainMenuAsDedicatedServerStartsMonitorBridge()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string token = Path.Combine(folder, "token");
            File.WriteAllLines(token, new[] { "user_id=1", "user_name=server", "access_token=t" });
            Start.Program.Setup(new[] { "-dedicatedserver", "-localport:25310", "-remoteport:25311", "-launcherToken", token,
                "-persistentdatapath:" + folder, "-datapath:" + folder, "-resources:" + DefinitionsTests.ShippedResources() });
            AccountClient.Instance.LoadFromFile(null, null); // signed in by the launcher, as DrmWatcher reads it
            EngineLoop.Start("Starter", typeof(Commandline).Assembly);
            try
            {
                EngineLoop.Step(0.1f);

                Assert.NotNull(GameObject.Find("ServerMonitorBridge"));
                Assert.Equal(25310, ServerMonitorBridge.SERVER_MONITOR_PORT);
            }
            finally
            {
                // The menu's objects (its "Audio" among them), the command line and the dedicated-server mode that the
                // game settles once per process must not reach the next tests.
                PlaySceneTests.DestroySceneObjects();
                Commandline.Set(new string[0]);
                typeof(g).GetField("_isDedicatedServer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            }
        }
    }
}
