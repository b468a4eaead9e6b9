/*
 * Writes a Base_en.csv into a test Resources folder and points LanguageManager's user path at a
 * folder that is never created. It then checks the texts looked up after loading the translations
 * and choosing English.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class LocalisationTests
{
    [Fact]
    public void TextsComeFromTheLanguagesCsvInResources()
    {
        string root = Path.Combine(Path.GetTempPath(), "LocalisationLang" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "Translations"));
        File.WriteAllText(Path.Combine(root, "Translations", "Base_en.csv"),
            "\"menu.play\";\"Play\";\"\"\n\"menu.quit\";\"Quit\";\"Leave\"\nnot a row\n");
        string userFolder = LanguageManager.LocalizationPath;
        LanguageManager.LocalizationPath = Path.Combine(root, "NoUserTexts");
        Resources.Folders.Add(root);
        try
        {
            var manager = LanguageManager.Instance;
            manager.LoadTranslations();
            manager.ChangeLanguage("en");

            // A plain lookup comes back upper-cased, and passing true returns the third column,
            // Leave. An unknown key returns the key itself.
            Assert.Equal("PLAY", manager.GetTextValue("menu.play"));
            Assert.Equal("Leave", manager.GetTextValue("menu.quit", true));
            Assert.Equal("menu.missing", manager.GetTextValue("menu.missing"));
        }
        finally
        {
            Resources.Folders.Remove(root);
            LanguageManager.LocalizationPath = userFolder;
            Directory.Delete(root, true);
        }
    }
}
