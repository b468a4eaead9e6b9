using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ylands;
using ylands.persistence;
using Xunit;

// The save library's jobs beside those of SaveLibraryTests, on a game saved in Documents/Ylands (the test run's own home).
[Collection("Engine")]
public class SaveLibraryJobsTests
{
    static void WithSavedGame(Action<YSaveManager, YlandSettings> body)
    {
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var saves = YSaveManager.Instance;
        try
        {
            saves.InitSaves(true);
            var save = new YlandSaveData();
            save.SerializeWorldAndSettings(new WorldData(new YlandSettings { mName = "Gull Rock", mGuid = Guid.NewGuid() }),
                new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
            saves.RegisterNewSaveData(save);
            Assert.True(saves.Save(save));
            body(saves, saves.AllSaveGames.Single());
        }
        finally
        {
            Directory.Delete(YSaveManager.RootSaveFolder, true);
            saves.InitSaves(true);
        }
    }

    // The scenario is written beside the saves, holds the save's yland as it is and is found again from disk; the
    // save stays.
    [Fact]
    public void ScenarioMadeFromASaveHoldsItsYland()
    {
        WithSavedGame((saves, game) =>
        {
            saves.CreateScenarioFromSave(game);

            saves.InitSaves(true);
            ScenarioSettings scenario = saves.AllScenarioSettings.Single(s => s.Name == "Gull Rock");
            ScenarioWorld world = saves.GetScenarioSaveData(scenario).LoadScenarioWorld();
            Assert.Equal(ScenarioWorld.DataType.EXACT_YLAND, world.YlandDataType);
            Assert.Equal("Gull Rock", world.ExactYland.LoadWorld(ObjectSerializationFlags.SaveLoad, false).Settings.mName);
            Assert.Single(Directory.GetFiles(YSaveManager.GetSaveFolderPath(YSaveManager.ScenarioDirectory)));
            Assert.Equal(game.mGuid, saves.AllSaveGames.Single().mGuid);
        });
    }

    // A backup copies the saves into a folder named after the version and the minute, under the user's application
    // data; with more than five backups the first in name order goes.
    [Fact]
    public void BackupCopiesTheSavesIntoADatedFolderAndKeepsFive()
    {
        string backups = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Ylands/Backup/";
        WithSavedGame((saves, game) =>
        {
            try
            {
                for (int i = 0; i < 5; i++)
                    Directory.CreateDirectory(backups + "0.0_2000010" + i + "_0000");

                saves.BackupSaves();

                string[] folders = Directory.GetDirectories(backups).Select(Path.GetFileName).ToArray();
                Assert.Equal(5, folders.Length);
                Assert.DoesNotContain("0.0_20000100_0000", folders);
                string dated = folders.Single(f => !f.StartsWith("0.0_2000"));
                Assert.Matches(@"^\d+\.\d+_\d{8}_\d{4}$", dated);
                Assert.True(File.Exists(backups + dated + "/SaveGames/GULL_ROCK.ylandsgame"));
            }
            finally
            {
                Directory.Delete(backups, true);
            }
        });
    }
}
