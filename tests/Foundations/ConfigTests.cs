/*
 * Tests GameConfig's start-up load by calling its private static RuntimeInitializeOnLoad through
 * reflection after setting up each source: stored PlayerPrefs values, a ydev.ini file beside the
 * data folder and the Commandline arguments. Each test checks which source wins for a variable,
 * and Variable.Source records that source. Every finally removes the stored keys, empties the
 * command line, restores the Application paths and loads again, so the shared variables go back to
 * their defaults for later tests in the Engine collection.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class ConfigTests
{
    [Fact]
    public void CommandLineBeatsStoredValueWhichBeatsDefault()
    {
        string persistentDataPath = Application.persistentDataPath;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "config-test-" + Guid.NewGuid().ToString("N"));
        // configkeys lists the stored keys separated by spaces. The cvf_ key is stored with
        // SetFloat and the cvb_ key with SetInt, 1 standing for true.
        PlayerPrefs.SetString("configkeys", "cvf_gameplay.autosave.periodSeconds cvb_gameplay.autosave.enable");
        PlayerPrefs.SetFloat("cvf_gameplay.autosave.periodSeconds", 60f);
        PlayerPrefs.SetInt("cvb_gameplay.autosave.enable", 1);
        // A switch is -<type letter>_<name>, with the value after a colon or as the next argument.
        // Here autosave is turned off and test.width gets 640.
        Commandline.Set(new[] { "-b_gameplay.autosave.enable:false", "-i_test.width", "640" });

        MethodInfo load = typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic);
        try
        {
            load.Invoke(null, null);

            // The period has only a stored value, so it reads 60 from UserConfig. Enable is stored
            // as 1, but the command line's false wins.
            Assert.Equal(60f, CvarAutoSavePeriodSeconds.Value);
            Assert.Equal(ConfigVariableSource.UserConfig, CvarAutoSavePeriodSeconds.Variable.Source);
            Assert.False(CvarbAutoSaveEnabled.Value);
            Assert.Equal(ConfigVariableSource.CommandLine, CvarbAutoSaveEnabled.Variable.Source);
            Assert.Equal(640, GameConfig.GetInt("test.width"));
            // A name that no source sets returns the default passed in, here "en".
            Assert.Equal("en", GameConfig.GetString("language", "en"));
        }
        finally
        {
            // Later tests get the defaults back.
            PlayerPrefs.DeleteKey("configkeys");
            PlayerPrefs.DeleteKey("cvf_gameplay.autosave.periodSeconds");
            PlayerPrefs.DeleteKey("cvb_gameplay.autosave.enable");
            Commandline.Set(new string[0]);
            // Loading with the prefs and the command line emptied resets the variables, and only
            // then is the persistent path put back.
            load.Invoke(null, null);
            Application.persistentDataPath = persistentDataPath;
        }
    }

    // The debug free camera rotation set on the command line is that setting's, not the place mode's (whose own key
    // tells whether place mode was ever activated).
    [Fact]
    public void FreeCameraRotationSettingIsNotThePlaceModes()
    {
        Commandline.Set(new[] { "-b_debug.freeCamRotEnabled:true" });
        MethodInfo load = typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic);
        try
        {
            load.Invoke(null, null);

            // One load with one switch: only the free-camera cvar becomes true, and the place-mode
            // one stays false.
            Assert.True(CvarFreeCamRotAllowed.Value);
            Assert.False(CvarPlaceModeEverActivated.Value);
        }
        finally
        {
            // Both values are set back by hand as well as reloaded.
            CvarFreeCamRotAllowed.Value = false;
            CvarPlaceModeEverActivated.Value = false;
            Commandline.Set(new string[0]);
            load.Invoke(null, null);
        }
    }

    // ydev.ini beside the data folder is read after the stored values and before the command line.
    [Fact]
    public void IniBeatsStoredValueAndLosesToCommandLine()
    {
        string dataPath = Application.dataPath, persistentDataPath = Application.persistentDataPath;
        string folder = Path.Combine(Path.GetTempPath(), "config-ini-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Application.dataPath = Path.Combine(folder, "Data");
        Application.persistentDataPath = folder;
        // The ini holds name=value lines with the same type prefixes as the command line. Spaces
        // around = are accepted, as the test.height line shows.
        File.WriteAllLines(Path.Combine(folder, "ydev.ini"), new[] { "f_gameplay.autosave.periodSeconds=90", "b_gameplay.autosave.enable=true", "i_test.height = 480" });
        PlayerPrefs.SetString("configkeys", "cvf_gameplay.autosave.periodSeconds");
        PlayerPrefs.SetFloat("cvf_gameplay.autosave.periodSeconds", 60f);
        // The period has 60 stored and 90 in the ini. Enable has true in the ini and false on the
        // command line.
        Commandline.Set(new[] { "-b_gameplay.autosave.enable:false" });

        MethodInfo load = typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic);
        try
        {
            load.Invoke(null, null);

            // The ini's 90 beats the stored 60, and for enable the command line's false beats the
            // ini's true.
            Assert.Equal(90f, CvarAutoSavePeriodSeconds.Value);
            Assert.Equal(ConfigVariableSource.Ini, CvarAutoSavePeriodSeconds.Variable.Source);
            Assert.False(CvarbAutoSaveEnabled.Value);
            Assert.Equal(ConfigVariableSource.CommandLine, CvarbAutoSaveEnabled.Variable.Source);
            Assert.Equal(480, GameConfig.GetInt("test.height"));
        }
        finally
        {
            PlayerPrefs.DeleteKey("configkeys");
            PlayerPrefs.DeleteKey("cvf_gameplay.autosave.periodSeconds");
            Commandline.Set(new string[0]);
            // dataPath is restored before the reload, so the reload looks for ydev.ini beside the
            // real data folder again. The temporary folder is deleted last.
            Application.dataPath = dataPath;
            load.Invoke(null, null);
            Application.persistentDataPath = persistentDataPath;
            Directory.Delete(folder, true);
        }
    }
}
