/*
 * Applies a display config that changes resolution, fullscreen, FOV and resolution scale, then
 * checks that the current config reads back equal. It also checks that the FOV cvar holds 75 and
 * that the height reached PlayerPrefs. Persistent data goes to a unique temp folder, and the
 * original settings and path are restored afterwards.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class DisplaySettingsTests
{
    [Fact]
    public void AppliedDisplaySettingsReachTheWindowAndTheCvarsAndAreKept()
    {
        string dataPath = Application.persistentDataPath;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "DisplaySettings" + System.Guid.NewGuid().ToString("N"));
        var before = DisplayConfig.CreateCurrent();
        try
        {
            // A copy, so that before keeps the original values for the restore in finally.
            var wanted = before.GetCopy();
            wanted.Resolution = new Resolution { width = 1280, height = 720 };
            // Toggling makes this a change whichever mode was on.
            wanted.Fullscreen = !before.Fullscreen;
            wanted.Fov = 75f;
            wanted.ResolutionScale = 0.5f;
            wanted.Apply();

            Assert.True(wanted.Equals(DisplayConfig.CreateCurrent()));
            Assert.Equal(75f, CvarGfxFov.Value);
            Assert.Equal(720, PlayerPrefs.GetInt("Screenmanager Resolution Height", 0));
        }
        finally
        {
            before.Apply();
            Directory.Delete(Application.persistentDataPath, true);
            Application.persistentDataPath = dataPath;
        }
    }
}
