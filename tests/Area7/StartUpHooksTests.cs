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
        SceneManager.RegisterScene("Area7Empty", () => { });
        try
        {
            EngineLoop.Start("Area7Empty", typeof(Commandline).Assembly);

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
}
