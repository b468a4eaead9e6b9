/*
 * Maps quality levels to dropdown options listed highest first, so an option's index equals
 * maxLevel minus its level. When the dropdown's current index or a requested level has no matching
 * option, the caption falls back to Custom. Translated labels are cached per loaded language.
 */
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// Fills Low-Mid-High-Ultra settings dropdowns and shows a Custom caption if the current level doesn't fit
    /// Readable labels plus internal int values
    /// LOW = 0, MIDDLE = 1, HIGH = 2, ULTRA = 3
    /// </summary>
    public static class SettingsLevelsUtility
    {
        private const string kLocKeySettigsValueLow = "gui.configMenu.generalSettings.Low";
        private const string kLocKeySettigsValueMedium = "gui.configMenu.generalSettings.Medium";
        private const string kLocKeySettigsValueHigh = "gui.configMenu.generalSettings.High";
        private const string kLocKeySettigsValueUltra = "gui.configMenu.generalSettings.Ultra";
        private const string kLocKeySettigsValueCustom = "gui.configMenu.generalSettings.Custom";

        private static readonly string[] kLowMidHighUltraLocKeys = new string[]
        {
            kLocKeySettigsValueLow,
            kLocKeySettigsValueMedium,
            kLocKeySettigsValueHigh,
            kLocKeySettigsValueUltra,
        };

        private static readonly string[] kLowMidHighUltraTranslated = new string[kLowMidHighUltraLocKeys.Length];

        private static string kCustomTranslated;

        private static string currentLanguageCode = string.Empty;

        private static void EnsureTranslationsLoaded()
        {
            // Translations are reloaded only when the loaded language differs from the one they
            // were last built for.
            if (currentLanguageCode == LanguageManager.Instance.LoadedLanguage)
                return;

            currentLanguageCode = LanguageManager.Instance.LoadedLanguage;
            for (int i = 0; i < kLowMidHighUltraLocKeys.Length; i++)
            {
                kLowMidHighUltraTranslated[i] = kLowMidHighUltraLocKeys[i].LocalizeBase();
            }

            kCustomTranslated = kLocKeySettigsValueCustom.LocalizeBase();
        }

        public static void InitializeDropdown(Dropdown drop, int maxLevel)
        {
            EnsureTranslationsLoaded();
            drop.options.Clear();
            // With maxLevel 3, i = 0..3 gives levels 3, 2, 1, 0, so ULTRA is option 0 and LOW is
            // option 3.
            for (int i = 0; i <= maxLevel; i++)
            {
                int levelValue = maxLevel - i;
                string translated = kLowMidHighUltraLocKeys[levelValue].LocalizeBase();
                drop.options.Add(DropdownUtility.CreateOption(translated, levelValue));
            }

            // If the index kept from earlier points past the rebuilt list, no option can be shown,
            // so the Custom caption is used instead.
            if (drop.value < drop.options.Count)
            {
                DropdownUtility.MatchCaptionTextToSelection(drop);
            }
            else
            {
                drop.captionText.text = kCustomTranslated;
            }
        }

        public static void SetDropdownValue(Dropdown drop, int level)
        {
            // kCustomTranslated is filled only by EnsureTranslationsLoaded, which this method does
            // not call, so InitializeDropdown must have run for the caption to have text.
            if (level < 0 || level >= drop.options.Count)
            {
                DropdownUtility.ForceDirtyValue(drop);
                drop.captionText.text = kCustomTranslated;
            }
            else
                drop.value = (drop.options.Count - 1) - level;
        }
    }
}
