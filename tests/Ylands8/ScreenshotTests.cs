using System.Linq;
using UnityEngine;
using Xunit;
using ylands;

public class ScreenshotTests
{
    [Fact]
    public void F12TakesAScreenshotAndNamesItInChat()
    {
        GameObject[] shown;
        var chat = ChatCommandTests.OpenChat(out shown);
        var shooter = new GameObject("ScreenShot").AddComponent<CScreenShot>();
        try
        {
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.F12, true);
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.F12, false);
            EngineLoop.Step(0.02f);

            string line = chat.GetChatEntries().Last().text;
            Assert.StartsWith("Documents/Ylands: Ylands_", line);
            Assert.EndsWith(".png", line);
        }
        finally
        {
            Object.DestroyImmediate(shooter.gameObject);
            ChatCommandTests.CloseChat(shown);
        }
    }
}
