using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using ylands;
using Xunit;

[Collection("Engine")]
public class TranslationImportTests
{
    // A player's own translation file from an older version: on loading, the game imports it against its current
    // definitions (a text whose id moved keeps its translation by its source text), writes the file back marked as
    // imported, and shows the translated names.
    [Fact]
    public void UserTranslationFileIsImportedAgainstTheDefinitionsAndShown()
    {
        string folder = Path.Combine(Path.GetTempPath(), "TranslationImportLang" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Voxels_cs.csv"), "Voxel=99.Name;STONE;Kámen\n");
        string userFolder = LanguageManager.LocalizationPath;
        LanguageManager.LocalizationPath = folder;
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var manager = LanguageManager.Instance;
        try
        {
            DataSource.Reload();
            manager.LoadTranslations();
            manager.ChangeLanguage("cs");

            Assert.Equal("KÁMEN", g.DB.GetVoxel(new AssetID(1)).NameTr);
            string[] imported = File.ReadAllLines(Path.Combine(folder, "Voxels_cs.csv"));
            Assert.Equal(TranslationsImporter.IMPORT_DONE_FLAG, imported[0]);
            Assert.Contains("Voxel=1.Name;STONE;Kámen", imported);
            Assert.DoesNotContain(imported, line => line.StartsWith("Voxel=99."));
        }
        finally
        {
            manager.ChangeLanguage("en");
            Resources.Folders.Remove(DefinitionsTests.ShippedResources());
            LanguageManager.LocalizationPath = userFolder;
            Directory.Delete(folder, true);
        }
    }
}
