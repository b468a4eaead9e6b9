/*
 * Drives a CScreenShot component through the engine loop with a simulated F12 press. It then takes
 * the chat's last entry to find the PNG that was written, checks that its size matches the screen
 * and deletes it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class ScreenshotTests
{
    // F12 writes a picture of the screen's size under the user's Documents (this month's screenshot folder) and names
    // it in the chat.
    [Fact]
    public void F12TakesAScreenshotAndNamesItInChat()
    {
        GameObject[] shown;
        var chat = ChatCommandTests.OpenChat(out shown);
        var shooter = new GameObject("ScreenShot").AddComponent<CScreenShot>();
        try
        {
            // A step with no key held comes first, so the next step sees F12 go from up to down.
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.F12, true);
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.F12, false);
            EngineLoop.Step(0.02f);

            string line = chat.GetChatEntries().Last().text;
            Assert.StartsWith("Documents/Ylands: Ylands_", line);
            Assert.EndsWith(".png", line);
            // The chat line ends in the file's name, which is joined to
            // Documents/Ylands/Screenshots and a folder named by today's full month name and year
            // in the current culture.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Ylands/Screenshots",
                DateTime.Today.ToString("MMMM yyyy"), line.Substring("Documents/Ylands: ".Length));
            Assert.True(File.Exists(file), file);
            var picture = new Texture2D(2, 2);
            picture.LoadImage(File.ReadAllBytes(file));
            // The file is deleted before the size asserts, so a failed size check still leaves no
            // picture behind.
            File.Delete(file);
            Assert.Equal(Screen.width, picture.width);
            Assert.Equal(Screen.height, picture.height);
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(shooter.gameObject);
            ChatCommandTests.CloseChat(shown);
        }
    }
}
