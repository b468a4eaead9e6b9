/*
 * Loads a one-entry English texts file from a test Resources folder. It checks that
 * PerformTextMagic expands a sign text's [DBTXT], [NL] and [AT] macros together.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class TextMacroTests
{
    // The engine keeps the texts file it loaded by path: another test's texts must not stand in for these, nor these
    // for theirs.
    static void ForgetLoadedTexts()
    {
        // If a Base_en asset is already loaded, it is destroyed, so the next lookup reads the file
        // from the folders again.
        var loaded = Resources.Load("Translations/Base_en");
        if (loaded != null)
            Object.DestroyImmediate(loaded);
    }

    [Fact]
    public void SignTextTurnsItsMacrosIntoTheBoundKeyALineBreakAndATranslatedText()
    {
        string root = Path.Combine(Path.GetTempPath(), "TextMacroLang" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "Translations"));
        File.WriteAllText(Path.Combine(root, "Translations", "Base_en.csv"), "\"sign.welcome\";\"Welcome aboard\";\"\"\n");
        string userFolder = LanguageManager.LocalizationPath;
        // The user path points at a folder that is never created, so only the Resources texts are
        // read.
        LanguageManager.LocalizationPath = Path.Combine(root, "NoUserTexts");
        ForgetLoadedTexts();
        Resources.Folders.Add(root);
        try
        {
            LanguageManager.Instance.LoadTranslations();
            LanguageManager.Instance.ChangeLanguage("en");

            // The spaces around sign.welcome are dropped for the lookup, and the text is
            // upper-cased. [NL] becomes a newline, and FLYMODE_ELEVATION_DECREASE shows its bound
            // key, L Shift, in coloured brackets.
            string text = CTextTools.PerformTextMagic("[DBTXT] sign.welcome []![NL]Hold[AT]FLYMODE_ELEVATION_DECREASE[] to sink");

            Assert.Equal("WELCOME ABOARD!\nHold<color=#74AA77FF>[</color><color=#339933>L Shift</color><color=#74AA77FF>]</color> to sink", text);
        }
        finally
        {
            Resources.Folders.Remove(root);
            ForgetLoadedTexts();
            LanguageManager.LocalizationPath = userFolder;
            Directory.Delete(root, true);
        }
    }
}
