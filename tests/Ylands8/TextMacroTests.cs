using System.IO;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class TextMacroTests
{
    [Fact]
    public void SignTextTurnsItsMacrosIntoTheBoundKeyALineBreakAndATranslatedText()
    {
        string root = Path.Combine(Path.GetTempPath(), "Ylands8Lang" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "Translations"));
        File.WriteAllText(Path.Combine(root, "Translations", "Base_en.csv"), "\"sign.welcome\";\"Welcome aboard\";\"\"\n");
        string userFolder = LanguageManager.LocalizationPath;
        LanguageManager.LocalizationPath = Path.Combine(root, "NoUserTexts");
        Resources.Folders.Add(root);
        try
        {
            LanguageManager.Instance.LoadTranslations();
            LanguageManager.Instance.ChangeLanguage("en");

            string text = CTextTools.PerformTextMagic("[DBTXT] sign.welcome []![NL]Hold[AT]FLYMODE_ELEVATION_DECREASE[] to sink");

            Assert.Equal("WELCOME ABOARD!\nHold<color=#74AA77FF>[</color><color=#339933>L Shift</color><color=#74AA77FF>]</color> to sink", text);
        }
        finally
        {
            Resources.Folders.Remove(root);
            LanguageManager.LocalizationPath = userFolder;
            Directory.Delete(root, true);
        }
    }
}
