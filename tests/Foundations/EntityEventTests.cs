/*
 * Loads the shipped definitions together with a test Resources folder and points LanguageManager
 * at a temporary folder that holds a Czech Actions csv. It then checks entity event 2823's NameTr
 * before and after switching to Czech. The finally switches back to English and restores the user
 * path before removing both folders.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using ylands;
using Xunit;

[Collection("Engine")]
public class EntityEventTests
{
    // The shipped entity event (under Definitions/EntityEvents) loads with the other definitions, is imported into the
    // player's translation of the actions' group and shows its translated name.
    [Fact]
    public void EntityEventDefinitionLoadsAndShowsItsTranslatedName()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        string folder = Path.Combine(Path.GetTempPath(), "EntityEventLang" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Actions_cs.csv"), "EntityEvent=2823.Name;OPENED;Otevřeno\n");
        string userFolder = LanguageManager.LocalizationPath;
        LanguageManager.LocalizationPath = folder;
        // Settings are loaded first if no test has loaded them yet.
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var manager = LanguageManager.Instance;
        try
        {
            DataSource.Reload();
            var opened = g.DB.GetEntityEvent(new AssetID(2823));
            // With no language chosen yet, the name shows as the definition's text, upper-cased.
            Assert.Equal("OPENED", opened.NameTr);

            manager.LoadTranslations();
            manager.ChangeLanguage("cs");

            // After the switch to cs, the csv's Czech text is shown, upper-cased too.
            Assert.Equal("OTEVŘENO", opened.NameTr);
            // Importing the translations leaves the user's csv row as it was written.
            Assert.Contains("EntityEvent=2823.Name;OPENED;Otevřeno", File.ReadAllLines(Path.Combine(folder, "Actions_cs.csv")));
        }
        finally
        {
            manager.ChangeLanguage("en");
            LanguageManager.LocalizationPath = userFolder;
            Directory.Delete(folder, true);
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
