/*
 * Defines the game's language codes and helpers that turn them into lists, display names and
 * positions. LanguageList returns the full set only when the "translator" command-line switch is
 * present. LanguageNames caches that list's codes as strings on first access. GetByIndex and
 * GetIdxForCode convert between a language and its position among all enum values, which are
 * declared in numeric order from 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class CLanguages : MonoBehaviour
{
    public enum Language
    {
        en = 0,
        es = 1,
        cs = 2,
        fr = 3,
        ru = 4,
    }

    // The first three are "core" languages and are always supported by the game.
    public static List<Language> CoreLanguages = new List<Language> {
        Language.en,
        Language.es,
        Language.cs,
    };

    // Languages which are in game but not supported across all gameplay modes.
    // They will only be available if you launch the game with `-translator`.
    public static List<Language> CoreAndExtraLanguages = new List<Language> {
        Language.en,
        Language.es,
        Language.cs,
        Language.fr,
        Language.ru,
    };

    public static List<Language> LanguageList
    {
        get
        {
            return Commandline.Has("translator") ? CoreAndExtraLanguages : CoreLanguages;
        }
    }

    /// <summary>
    /// Filled once by LanguageNames and never cleared, so it keeps whichever LanguageList was
    /// current at first access.
    /// </summary>
    public static List<string> LanguageListNames = new List<string>();
    public static List<string> LanguageNames
    {
        get
        {
            if (LanguageListNames.Count == 0)
            {
                foreach (Language lang in LanguageList)
                {
                    LanguageListNames.Add(lang.ToString().Replace("Language.", string.Empty));
                }
            }

            return LanguageListNames;
        }
    }

    /// <summary>
    /// Returns the language's name written in that language; a value outside the enum gives an
    /// empty string.
    /// </summary>
    public static string GetTranslatedName(Language code)
    {
        switch(code)
        {
            case Language.en : 
                return "ENGLISH";
            case Language.es : 
                return "ESPAÑOL";
            case Language.cs : 
                return "ČEŠTINA";
            case Language.fr:
                return "FRANÇAIS";
            case Language.ru:
                return "PУССКИЙ";
            default: 
                return string.Empty;
        }
    }

    /// <summary>
    /// Counts positions over every enum value, not over LanguageList, so index 3 gives fr even
    /// without the translator switch; an index outside 0..4 falls back to en.
    /// </summary>
    public static Language GetByIndex(int index)
    {
        int i = 0;
        foreach(Language lang in System.Enum.GetValues(typeof(Language)))
        {
            if (i == index) {
                return lang;
            }

            i++;
        }

        return Language.en;
    }

    /// <summary>
    /// Compares against the enum's ToString exactly and case-sensitively, e.g. "ru" gives 4 and
    /// "RU" gives -1.
    /// </summary>
    public static int GetIdxForCode(string code)
    {
        int i = 0;
        foreach(Language lang in System.Enum.GetValues(typeof(Language)))
        {
            if (lang.ToString() == code) {
                return i;
            }

            i++;
        }

        return -1;
    }
}
