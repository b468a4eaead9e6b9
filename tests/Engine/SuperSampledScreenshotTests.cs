using System.Linq;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class SuperSampledScreenshotTests
{
    // Ctrl+F12 takes the four-times screenshot: time stands still while the detail is raised, the shot is taken and
    // named in chat some frames later, and then time runs again.
    [Fact]
    public void CtrlF12PausesTimeTakesTheFourTimesShotAndResumes()
    {
        GameObject[] shown;
        var chat = ChatCommandTests.OpenChat(out shown);
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        var shooter = new GameObject("ScreenShot").AddComponent<CScreenShot>();
        try
        {
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.LeftControl, true);
            Input.SetKey(KeyCode.F12, true);
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.F12, false);
            Input.SetKey(KeyCode.LeftControl, false);
            Assert.Equal(0f, Time.timeScale);

            for (int frame = 0; frame < 100 && Time.timeScale == 0f; frame++)
                EngineLoop.Step(0.02f);

            Assert.Equal(1f, Time.timeScale);
            string line = chat.GetChatEntries().Last().text;
            Assert.StartsWith("Documents/Ylands:(4x) Ylands_4x_", line);
            Assert.EndsWith(".png", line);
        }
        finally
        {
            Time.timeScale = 1f;
            Object.DestroyImmediate(shooter.gameObject);
            Object.DestroyImmediate(camera);
            ChatCommandTests.CloseChat(shown);
        }
    }
}
