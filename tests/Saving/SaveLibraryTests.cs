/*
 * Runs one end-to-end test of the save library against the real plays folder. It saves a game and
 * reads the library again from disk. It then renames, clones and deletes the game, checking after
 * each step which file names the folder holds. At the end it deletes the whole save root and reads
 * the library again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ylands;
using ylands.persistence;
using Xunit;

[Collection("Engine")]
public class SaveLibraryTests
{
    // The saves live in Documents/Ylands (the test run's own home): a game saved, found again when the library
    // is read from disk, renamed, duplicated and deleted, each time with its file.
    [Fact]
    public void SavedGameIsListedRenamedDuplicatedAndDeletedOnDisk()
    {
        // GameConfig is started through its private hook only when its variable table is still
        // null, so a run that already started it is left as it is.
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var saves = YSaveManager.Instance;
        string folder = YSaveManager.GetSaveFolderPath(YSaveManager.PlaysDirectory);
        // The names are sorted so the array comparisons below do not depend on the order in which
        // the file system lists files.
        Func<string[]> files = () => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x).ToArray();
        try
        {
            saves.InitSaves(true);
            var save = new YlandSaveData();
            save.SerializeWorldAndSettings(new WorldData(new YlandSettings { mName = "Gull Rock", mGuid = Guid.NewGuid() }),
                new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
            saves.RegisterNewSaveData(save);
            Assert.True(saves.Save(save));

            // Reading the library again with InitSaves(true) shows that the save is found on disk
            // and not only held in memory.
            saves.InitSaves(true);
            YlandSettings listed = saves.AllSaveGames.Single();
            Assert.Equal("Gull Rock", listed.mName);
            // The file name comes from the game's name in capitals with an underscore: "Gull Rock"
            // gives GULL_ROCK.ylandsgame.
            Assert.Equal(new[] { "GULL_ROCK.ylandsgame" }, files());

            saves.ModifySave(listed, "Bay");
            Assert.Equal(new[] { "BAY.ylandsgame" }, files());

            YlandSettings copy = saves.CloneSave(listed);
            Assert.NotEqual(listed.mGuid, copy.mGuid);
            // The clone takes the next free name, BAY(1), beside the original.
            Assert.Equal(new[] { "BAY(1).ylandsgame", "BAY.ylandsgame" }, files());

            saves.DeleteSave(listed);
            Assert.Equal(new[] { "BAY(1).ylandsgame" }, files());
            saves.InitSaves(true);
            // After a fresh read from disk only the clone remains, matched by its guid.
            Assert.Equal(copy.mGuid, saves.AllSaveGames.Single().mGuid);
        }
        finally
        {
            // The save root is deleted even when an assert fails, and the library is read again
            // from the emptied disk for the next test in the collection.
            Directory.Delete(YSaveManager.RootSaveFolder, true);
            saves.InitSaves(true);
        }
    }
}
