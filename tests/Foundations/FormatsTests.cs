/*
 * Round-trips two saved formats through bytes: a blueprint's header with empty data, and a saved
 * game's settings with its module map. It also checks CTextTools' bracket macros, and saves a
 * persistent setting with GameConfig.Save so that a fresh start-up load reads it back.
 */
using System;
using System.Reflection;
using Xunit;
using ylands;

public class FormatsTests
{
    [Fact]
    public void BlueprintKeepsHeaderAndDataThroughBytes()
    {
        var world = Guid.NewGuid();
        var blueprint = new Blueprint();
        // Only the header is stored, and only Name and WorldId are checked after loading.
        blueprint.StoreHeader(new BlueprintHeader("Tower", "author-1", "Nick", world));
        byte[] bytes = blueprint.ToBytes();

        var loaded = new Blueprint();
        loaded.FromBytes(bytes);
        Assert.Equal("Tower", loaded.LoadHeader().Name);
        Assert.Equal(world, loaded.LoadHeader().WorldId);
        // No data was stored, so the loaded terrain is empty.
        Assert.Empty(loaded.LoadData().Terrain);
    }

    [Fact]
    public void TextMacrosBreakLinesLookUpTextsAndNameKeys()
    {
        // [NL] becomes a newline, and [DBTXT]key[] with no such text leaves the key. [AT]JUMP[]
        // shows its bound key, Space, in coloured brackets, while a lowercase jump stays plain
        // text.
        Assert.Equal("first\nno.such.key done", CTextTools.PerformTextMagic("first[NL][DBTXT]no.such.key[] done"));
        Assert.Equal("press <color=#74AA77FF>[</color><color=#339933>Space</color><color=#74AA77FF>]</color> to jump",
            CTextTools.PerformTextMagic("press [AT]JUMP[] to jump"));
        Assert.Equal("press jump to jump", CTextTools.PerformTextMagic("press [AT]jump[] to jump"));
    }

    [Fact]
    public void SavedGameKeepsSettingsAndModuleMapThroughBytes()
    {
        var save = new YlandSaveData();
        save.LoadSettings().mName = "Home";
        save.LoadSettings().mSeed = "SEED42";
        // The edits made through LoadSettings are serialized before ToBytes is called, and the
        // loaded copy is checked for both fields.
        save.SerializeSettings();
        byte[] bytes = save.ToBytes();

        var loaded = new YlandSaveData();
        loaded.FromBytes(bytes);
        Assert.Equal("Home", loaded.LoadSettings().mName);
        Assert.Equal("SEED42", loaded.LoadSettings().mSeed);
        // The module map has one entry for each current runtime serialized type.
        Assert.Equal(SerializedTypeInfo.CurrentRuntimeTypes.Length, loaded.LoadModuleMap().Length);
    }

    [Fact]
    public void PersistentSettingIsSavedAndReadBackAtStart()
    {
        var start = typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic);
        start.Invoke(null, null);
        CvarFavoriteCharHair.Value = 7;
        GameConfig.Save();
        // The value is set to 0, so a 7 after the second load can only come from the saved config.
        CvarFavoriteCharHair.Value = 0;

        start.Invoke(null, null);
        Assert.Equal(7, CvarFavoriteCharHair.Value);
        Assert.Equal(ConfigVariableSource.UserConfig, CvarFavoriteCharHair.Variable.Source);
    }
}
