using System.Collections;
using System.IO;
using System.Reflection;
using Base.GarleVex;
using Base.Utils;
using TerrainEngine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ylands;

// The game's start-up hooks as the start runs them: the engine's hooks run the ordered ones by their Order.
[Collection("Engine")]
public class StartUpHooksTests
{
    [Fact]
    public void OrderedHooksRunInTheirOrderBeforeTheFirstScene()
    {
        SceneManager.RegisterScene("StartUpHooksEmpty", () => { });
        try
        {
            EngineLoop.Start("StartUpHooksEmpty", typeof(Commandline).Assembly);

            // ApplicationQuit's hook (Order -2) comes before DrmWatcher's (no Order: last).
            GameObject quit = GameObject.Find("Application Quit");
            Assert.NotNull(quit);
            Assert.NotNull(DrmWatcher.Instance);
            Assert.True(quit.GetInstanceID() < DrmWatcher.Instance.gameObject.GetInstanceID());
        }
        finally
        {
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
                if (go != null && go.transform.parent == null) Object.DestroyImmediate(go);
        }
    }

    // The play scene's begin-play (StartUp) runs the methods marked to run at its start, in a hosted game.
    [Fact]
    public void BeginPlayRunsTheSceneStartupMethods()
    {
        MonoBehaviour coroHost = CoroHostProvider.CoroHost;
        string token = Path.GetTempFileName();
        File.WriteAllLines(token, new[] { "user_id=7", "user_name=player", "access_token=t" });
        var events = (IList)typeof(LoadingProgress).GetField("_blockEventsInSequence", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LoadingProgress.Instance);
        using (var session = new ConsoleCommandTests.Session())
        {
            // Behind the gate: signed in by the launcher, with the preloader's coroutine host.
            AccountClient.Instance.LoadFromFile(token, null);
            CoroHostProvider.CoroHost = new GameObject("ApplicationQuit").AddComponent<ApplicationQuit>();
            try
            {
                LoadingProgress.Instance.AddBlockEvent(new VectorI3(3, 0, 4), "generated");

                AutoInvokeMethod.ExecuteCallbacks(AutoInvocationPoint.BeginPlay);

                // The block loading log of the scene before is cleaned.
                Assert.Empty(events);
            }
            finally
            {
                Object.DestroyImmediate(CoroHostProvider.CoroHost.gameObject);
                CoroHostProvider.CoroHost = coroHost;
            }
        }
    }
}
