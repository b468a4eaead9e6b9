// The server monitor's start: the engine player's part. Builds the monitor's one scene (Scene.cs) and runs
// frames until Application.Quit. Its data folder is Data beside the program, so that
// Application.dataPath + "\..\Quarero.exe" is the game's start copied beside it (run with MONO_IOMAP=all).
// Its server list is read from Documents/Quarero/ServerMonitor/Servers ($HOME under Mono).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Monitor
{
    public static partial class Program
    {
        public const string SceneName = "ServerMonitor";

        public static int Main(string[] args)
        {
            SceneManager.RegisterScene(SceneName, BuildScene);
            EngineLoop.Start(SceneName);
            EngineLoop.Run();
            return 0;
        }
    }
}
