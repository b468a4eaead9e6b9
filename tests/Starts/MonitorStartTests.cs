using System.IO;
using quarero.ServerMonitor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Starts
{
    [Collection("Engine")]
    public class MonitorStartTests
    {
        // The monitor's scene reads the server list under Documents and waits with the first server stopped.
        [Fact]
        public void MonitorSceneReadsServerListAndWaits()
        {
            string documents = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(documents + "Servers");
            File.WriteAllText(documents + "Servers/Island.json", "{\"Name\":\"Island\",\"LocalPort\":\"25300\",\"RemotePort\":\"25301\"}");
            MainPage.DataFolderPath = documents;
            NetworkManager.Servers.Clear();

            // The game's scenes come first, so that they keep their build indices in this one process (Starter is 1).
            typeof(Start.Program).GetMethod("RegisterScenes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            SceneManager.RegisterScene(Monitor.Program.SceneName, Monitor.Program.BuildScene);
            SceneManager.LoadSceneNow(Monitor.Program.SceneName);
            for (int i = 0; i < 3; i++) EngineLoop.Step(0.1f);

            Assert.Equal("Island", Assert.Single(NetworkManager.Servers).Name);
            MainPage page = Object.FindObjectOfType<MainPage>();
            Assert.Same(page, NetworkManager.MainPage);
            Assert.Equal("Island", page.ServerDropdown.captionText.text);
            Assert.Equal("STOPPED", page.ServerStatusText.text);
            Assert.False(page.StopButton.interactable);
        }
    }
}
