/*
 * Loads per-language translation tables from semicolon-separated text and answers lookups by
 * category. A single lazily created instance holds a dictionary keyed by language name; the first
 * lookup runs LoadTranslations, which fills nine category dictionaries for each entry of
 * CLanguages.LanguageList, preferring a .csv file under LocalizationPath over a bundled Resources
 * text asset. Every lookup goes through GetTranslationsForCurrentLanguage, which picks the table
 * for the code held in the "language" cvar and falls back to "en"; most getters uppercase a hit
 * with the language's culture and add each miss to the static _missingKeys set. ChangeLanguage
 * stores the new code and raises both change events. ReadCSV is a separate quote-aware reader that
 * returns rows of fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;
using System.Globalization;

namespace ylands {

    public class LanguageManager {

        /// <summary>
        /// Created by the Instance getter on first access and kept for the rest of the run.
        /// </summary>
        private static LanguageManager _instance = null;
        /// <summary>
        /// Stays null until LoadTranslations runs. Its keys are language.ToString() values, and
        /// LoadedLanguage codes are matched against them.
        /// </summary>
        private Dictionary<string, TranslationsForLanguage> m_Translations = null;

        /// <summary>
        /// Resolves to the user's Documents folder plus Ylands/Localization. A file named like
        /// "Tags_" + language + ".csv" in this folder replaces the bundled text for that group.
        /// </summary>
        public static string LocalizationPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) +
            Path.DirectorySeparatorChar + "Ylands" + Path.DirectorySeparatorChar + "Localization";

        /// <summary>
        /// Both events start with an empty handler, so FireCallbacks can invoke them without a null
        /// check.
        /// </summary>
        public event Action<LanguageManager> OnChangeLanguage = (LanguageManager _) => { };
        public event Action OnLanguageChanged = () => { };

        /// <summary>
        /// Every failed lookup adds a (language, id) pair here. Because this is a set using
        /// LangTuple equality, a key that misses repeatedly is stored only once.
        /// </summary>
        public static HashSet<LangTuple> _missingKeys = new HashSet<LangTuple>();

        /// <summary>
        /// LoadTranslations turns the watcher off before rebuilding the tables and turns it back on
        /// afterwards.
        /// </summary>
        public TranslationFilesWatcher Watcher = new TranslationFilesWatcher(LocalizationPath);

        /// <summary>
        /// ProcessLine splits translation lines on semicolons, not commas.
        /// </summary>
        private static readonly char[] delimiterChar = { ';' };

        /// <summary>
        /// Registers the cvar under the name "language" with "en" as its default value.
        /// </summary>
        private class CvarCurrentLanguageCode : CvarBase<string, CvarCurrentLanguageCode> {
            static CvarCurrentLanguageCode() {
                Setup("language", "en", true);
            }
        }

        // language code, generally a two letter ISO code like "cs" or "en"
        public string LoadedLanguage => CvarCurrentLanguageCode.Value;

        // culture info is a .NET property that keeps track of language specific settings like capitalization rules
        // this depends on the current language, which we set from calling classes
        public CultureInfo CurrentCultureInfo {
            // Only four codes map to a specific culture, for example "cs" maps to cs-CZ. Any other
            // code, even one that has loaded tables, gets the invariant culture, so its
            // uppercasing follows invariant rules.
            get {
                switch (LoadedLanguage) {
                    case "es":
                        return CultureInfo.GetCultureInfo("es-ES");
                    case "en":
                        return CultureInfo.GetCultureInfo("en-US");
                    case "cs":
                        return CultureInfo.GetCultureInfo("cs-CZ");
                    case "nl":
                        return CultureInfo.GetCultureInfo("nl-NL");
                    default:
                        return CultureInfo.InvariantCulture;
                }
            }
        }

        /// <summary>
        /// Holds one dictionary per translation group file. Because this is a struct, copies share
        /// the same dictionary references.
        /// </summary>
        public struct TranslationsForLanguage {
            public Dictionary<string, string> m_Actions;
            public Dictionary<string, string> m_Bio;
            public Dictionary<string, string> m_Voxels;
            public Dictionary<string, string> m_Entities;
            public Dictionary<string, string> m_ItemGroups;
            public Dictionary<string, string> m_Tags;
            public Dictionary<string, string> m_Scripts;
            public Dictionary<string, string> m_Base;
            public Dictionary<string, string> m_SpawnChains;

            /// <summary>
            /// New dictionaries are created before filling. LoadTranslations reuses one struct
            /// variable for every language, and this step is what gives each language its own set
            /// of dictionaries.
            /// </summary>
            public void Load(CLanguages.Language language) {
                m_Actions = new Dictionary<string, string>();
                m_Bio = new Dictionary<string, string>();
                m_Voxels = new Dictionary<string, string>();
                m_Entities = new Dictionary<string, string>();
                m_ItemGroups = new Dictionary<string, string>();
                m_Tags = new Dictionary<string, string>();
                m_Scripts = new Dictionary<string, string>();
                m_Base = new Dictionary<string, string>();
                m_SpawnChains = new Dictionary<string, string>();

                LoadNameTranslations(language, "Actions", m_Actions);
                LoadNameTranslations(language, "Bio", m_Bio);
                LoadNameTranslations(language, "Voxels", m_Voxels);
                LoadNameTranslations(language, "Entities", m_Entities);
                LoadNameTranslations(language, "Item Groups", m_ItemGroups);
                LoadNameTranslations(language, "Tags", m_Tags);
                LoadNameTranslations(language, "Scripts", m_Scripts);
                LoadNameTranslations(language, "Base", m_Base);
                LoadNameTranslations(language, "SpawnChains", m_SpawnChains);
            }

            /// <summary>
            /// Builds both source names from the group and the language. For the "Tags" group, the
            /// resource is "Translations/Tags_" + language and the file is LocalizationPath/Tags_ +
            /// language + ".csv".
            /// </summary>
            private void LoadNameTranslations(CLanguages.Language language, string groupName, Dictionary<string, string> d) {
                string text = null;
                string resourcePath = "Translations/" + groupName + "_" + language;

                string filePath = LocalizationPath + Path.DirectorySeparatorChar + groupName + "_" + language + ".csv";
                // A file in the localization folder takes precedence, and in that case the
                // resource is not read. AreCustomTexts is set to true here, and nothing in this
                // class sets it back to false.
                if (File.Exists(filePath)) {
                    g.LangManager.AreCustomTexts = true;
                    //Only import entries we are interested on.
                    switch (groupName.ToLower()) {
                        // The switch matches the group name in lowercase and passes the group's
                        // canonical name to the importer. "Base" has no case, so for that group
                        // the file is only read.
                        case ("actions"):
                            TranslationsImporter.ImportEntriesWithName("Actions", TranslationsImporter.GetActions(), language.ToString(), true);
                            break;
                        case ("bio"):
                            TranslationsImporter.ImportEntriesWithName("Bio", TranslationsImporter.GetBio(), language.ToString(), true);
                            break;
                        case ("entities"):
                            TranslationsImporter.ImportEntriesWithName("Entities", TranslationsImporter.GetEntities(), language.ToString(), true);
                            break;
                        case ("scripts"):
                            TranslationsImporter.ImportEntriesWithName("Scripts", TranslationsImporter.GetScripts(), language.ToString(), true);
                            break;
                        case ("voxels"):
                            TranslationsImporter.ImportEntriesWithName("Voxels", TranslationsImporter.GetVoxels(), language.ToString(), true);
                            break;
                        case ("item groups"):
                            TranslationsImporter.ImportEntriesWithName("Item Groups", TranslationsImporter.GetCatalogItemGroups(), language.ToString(), true);
                            break;
                        case ("tags"):
                            TranslationsImporter.ImportEntriesWithName("Tags", TranslationsImporter.GetTags(), language.ToString(), true);
                            break;
                        case ("spawnchains"):
                            TranslationsImporter.ImportEntriesWithName("SpawnChains", TranslationsImporter.GetSpawnChains(), language.ToString(), true);
                            break;
                        default:
                            break;
                    }

                    // The file text then goes through the same line parsing as a resource's text.
                    StreamReader reader = new StreamReader(filePath);
                    text = reader.ReadToEnd();
                    reader.Close();
                } else {
                    try {
                        // If the resource is missing, Resources.Load returns null and the "as"
                        // cast gives null. Reading .text then throws, the catch logs the failure,
                        // text stays null, and the dictionary stays empty.
                        TextAsset asset = Resources.Load(resourcePath) as TextAsset;
                        text = asset.text;
                    } catch (Exception ex) {
                        Debug.Log("Could not load " + resourcePath);
                        Debug.LogWarning(ex.Message);
                    }
                }

                if (text != null) {
                    // Each physical line is parsed on its own. Quoted text that spans several
                    // lines is not joined here, unlike in ReadCSV.
                    using (StringReader reader = new StringReader(text)) {
                        string line;
                        while ((line = reader.ReadLine()) != null) {
                            ProcessLine(line, d);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The constructor is private, so the only way to get an instance is through Instance.
        /// </summary>
        private LanguageManager() { }

        public static LanguageManager Instance {
            get {
                if (_instance == null) {
                    _instance = new LanguageManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Neither validates the code nor reloads the tables. A code with no loaded table is
        /// resolved later through the "en" fallback in GetTranslationsForCurrentLanguage.
        /// </summary>
        public void ChangeLanguage(string languageCode) {
            CvarCurrentLanguageCode.Value = languageCode;
            FireCallbacks();
        }

        /// <summary>
        /// Listeners of OnChangeLanguage always run before listeners of OnLanguageChanged.
        /// </summary>
        public void FireCallbacks() {
            OnChangeLanguage(this);
            OnLanguageChanged();
        }

        /// <summary>
        /// Looks the key up in the Base group. A hit is uppercased with CurrentCultureInfo unless
        /// keepCase is true. A miss returns the key exactly as given, without uppercasing.
        /// </summary>
        public string GetTextValue(string key, bool keepCase = false) {
            bool ok;
            string translation = g.LangManager.GetBaseTr(key, out ok);
            return ok ? (keepCase ? translation : translation.ToUpper(CurrentCultureInfo)) : key;
        }


        /// <summary>
        /// Used as the element type of _missingKeys. Two tuples are equal only when both Lang and
        /// Key match.
        /// </summary>
        [Serializable]
        public struct LangTuple : IEquatable<LangTuple> {
            public string Lang;
            public string Key;

            public LangTuple(string lang, string key) {
                Lang = lang;
                Key = key;
            }

            public override int GetHashCode() {
                // XOR combines the two hash codes, so ("en","cs") and ("cs","en") share a hash
                // code. Equals still tells them apart.
                return Lang.GetHashCode() ^ Key.GetHashCode();
            }

            public override bool Equals(object obj) {
                return obj is LangTuple && Equals((LangTuple)obj);
            }

            public bool Equals(LangTuple lt) {
                return ((lt.Key == Key) && (lt.Lang == Lang));
            }
        }


        /// <summary>
        /// Becomes true once any group file is found in LocalizationPath.
        /// </summary>
        public bool AreCustomTexts { get; private set; }

        private TranslationsForLanguage GetTranslationsForCurrentLanguage() {
            // The tables are loaded lazily, the first time any lookup needs them.
            if (m_Translations == null) {
                LoadTranslations();
            }

            TranslationsForLanguage translations;
            if (m_Translations.TryGetValue(LoadedLanguage, out translations)) {
                return translations;
            }
            // If the cvar holds a code with no table, the error is logged and the English table is
            // used instead.
            Debug.LogError("can't find loaded language: " + LoadedLanguage);

            // load a default language if we can't find the loaded one
            m_Translations.TryGetValue("en", out translations);
            return translations;
        }

        /// <summary>
        /// Unlike the other category getters, this returns the Base translation in its stored case.
        /// On a miss it returns the id itself.
        /// </summary>
        public string GetBaseTr(string id, out bool ok) {

            TranslationsForLanguage translations = GetTranslationsForCurrentLanguage();
            string translation;
            if (translations.m_Base.TryGetValue(id, out translation)) {
                ok = true;
                return translation;
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            ok = false;
            return id;
        }


        /// <summary>
        /// Gets the base tr.
        /// </summary>
        /// <returns>True if the Translation is supported by tha language.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="translation">Translation.</param>
        public bool GetBaseTr(string id, out string translation) {
            // On a miss, TryGetValue leaves translation as null. The id is not substituted here,
            // unlike in GetTagTr.
            if (GetTranslationsForCurrentLanguage().m_Base.TryGetValue(id, out translation)) {
                return true;
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            return false;
        }

        /// <summary>
        /// A hit is uppercased with CurrentCultureInfo. A miss is recorded in _missingKeys and
        /// returns the id unchanged with ok set to false. The biome, action, script, spawn chain
        /// and entity getters follow the same pattern, each using its own dictionary.
        /// </summary>
        public string GetVoxelTr(string id, out bool ok) {
            TranslationsForLanguage translations = GetTranslationsForCurrentLanguage();
            string translation;
            if (translations.m_Voxels.TryGetValue(id, out translation)) {
                ok = true;
                return translation.ToUpper(CurrentCultureInfo);
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            ok = false;
            return id;
        }

        /// <summary>
        /// Reads the Bio group dictionary.
        /// </summary>
        public string GetBiomeTr(string id, out bool ok) {
            TranslationsForLanguage translations = GetTranslationsForCurrentLanguage();
            string translation;
            if (translations.m_Bio.TryGetValue(id, out translation)) {
                ok = true;
                return translation.ToUpper(CurrentCultureInfo);
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            ok = false;
            return id;
        }

        public string GetActionTr(string id, out bool ok) {
            TranslationsForLanguage translations = GetTranslationsForCurrentLanguage();
            string translation;
            if (translations.m_Actions.TryGetValue(id, out translation)) {
                ok = true;
                return translation.ToUpper(CurrentCultureInfo);
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            ok = false;
            return id;
        }

        /// <summary>
        /// Returns the result as a bool. On a miss, translation is set to the id rather than left
        /// null.
        /// </summary>
        public bool GetTagTr(string id, out string translation) {
            if (GetTranslationsForCurrentLanguage().m_Tags.TryGetValue(id, out translation)) {
                translation = translation.ToUpper(CurrentCultureInfo);
                return true;
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            translation = id;
            return false;
        }


        
        /// <summary>
        /// First tries the Scripts group using the type's translatable name id. If that fails, it
        /// returns "_" plus the ScriptAttribute Name uppercased with the current thread culture
        /// rather than CurrentCultureInfo. With no attribute it returns "_" plus type.ToString(),
        /// which is the full type name.
        /// </summary>
        public string GetScriptClassName(Type type) {
            var tr = GetScriptTr(ScriptUtil.GetTranslatableClassStringID(type, ScriptUtil.StringType.Name), out var ok);
            if (!ok) {
                ScriptAttribute attr = ReflectionUtil.GetAttribute<ScriptAttribute>(type, false);
                if (attr != null) {
                    return "_" + attr.Name.ToUpper();
                }

                return "_" + type;
            }

            return tr;
        }

        public string GetScriptTr(string id, out bool ok) {
            TranslationsForLanguage translations = GetTranslationsForCurrentLanguage();
            string translation;
            if (translations.m_Scripts.TryGetValue(id, out translation)) {
                ok = true;
                return translation.ToUpper(CurrentCultureInfo);
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            ok = false;
            return id;
        }

        /// <summary>
        /// On a miss, this returns the caller's fallback instead of the id, although the id is
        /// still recorded as missing.
        /// </summary>
        public string GetItemGroupTranslation(string id, string fallback) {
            TranslationsForLanguage translations = GetTranslationsForCurrentLanguage();
            string translation;
            if (translations.m_ItemGroups.TryGetValue(id, out translation)) {
                return translation.ToUpper(CurrentCultureInfo);
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            return fallback;
        }


        public string GetSpawnChainTranslation(string id, out bool ok) {
            TranslationsForLanguage translations = GetTranslationsForCurrentLanguage();
            string translation;
            if (translations.m_SpawnChains.TryGetValue(id, out translation)) {
                ok = true;
                return translation.ToUpper(CurrentCultureInfo);
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            ok = false;
            return id;
        }
        /// <summary>
        /// Sorts by Name first, then by StageName, using culture-sensitive String.Compare. For
        /// example, ("Bear","Z") sorts before ("Wolf","A"), and ("Wolf","B") sorts before
        /// ("Wolf","C").
        /// </summary>
        public struct SpawnChainKey : IComparable<SpawnChainKey> {
            public string Name;
            public string StageName;

            public SpawnChainKey(string Name_, string StageName_) {
                Name = Name_;
                StageName = StageName_;
            }

            public int CompareTo(SpawnChainKey other) {
                int nameComp = String.Compare(Name, other.Name);
                if (nameComp == 0) {
                    return String.Compare(StageName, other.StageName);
                } else {
                    return nameComp;
                }
            }
        }

        public string GetEntityTr(string id, out bool ok) {
            TranslationsForLanguage translations = GetTranslationsForCurrentLanguage();
            string translation;
            if (translations.m_Entities.TryGetValue(id, out translation)) {
                ok = true;
                return translation.ToUpper(CurrentCultureInfo);
            }

            _missingKeys.Add(new LangTuple(g.LangManager.LoadedLanguage, id));
            ok = false;
            return id;
        }


        /// <summary>
        /// Returns the original string when it has no entry in the dictionary.
        /// </summary>
        private string GetTranslation(string original, Dictionary<string, string> d) {
            if (d.TryGetValue(original, out var translation)) {
                return translation;
            }

            return original;
        }

        /// <summary>
        /// Strips every double quote, including any inside the text, and then splits on ';'. Only
        /// lines with exactly three fields are kept. The line "HELLO";"Hello";"Ahoj" stores
        /// d["HELLO"] = "Ahoj", while HELLO;Hello; falls back to the second field and stores
        /// "Hello". Lines with two or four fields, such as text containing a semicolon, are skipped
        /// silently.
        /// </summary>
        static void ProcessLine(string line, Dictionary<string, string> d) {
            string textWithNoQuotes = line.Replace("\"", string.Empty);
            string[] split = textWithNoQuotes.Split(delimiterChar);
            if (split.Length == 3) {
                string original = split[0];
                string translation = split[2];
                if (translation.Length == 0) {
                    translation = split[1];
                }

                // On a duplicate first field the later line replaces the earlier one.
                d[original] = translation;
            }
        }

        /// <summary>
        /// Rebuilds the whole table from scratch, replacing whatever was loaded before.
        /// </summary>
        public void LoadTranslations() {
            Watcher.TurnOff();

            //Collection of <language name, Collection of translations by file name>
            m_Translations = new Dictionary<string, TranslationsForLanguage>();

            TranslationsForLanguage translations = new TranslationsForLanguage();
            foreach (CLanguages.Language language in CLanguages.LanguageList) {
                translations.Load(language);
                // Dictionary.Add throws if two languages produce the same ToString() value.
                m_Translations.Add(language.ToString(), translations);
            }

            Watcher.TurnOn();
        }

        /// <summary>
        /// Returns one list per logical row. A quoted field may contain the delimiter and may
        /// continue over several lines, which are joined with "\n", and \" inside a field becomes a
        /// plain quote. With a comma delimiter, a,"b,c",d gives [a, b,c, d]. The two lines x,"hello
        /// and world",y give [x, hello\nworld, y]. An empty line outside quotes gives an empty row.
        /// </summary>
        public static List<List<string>> ReadCSV(string path, char delimiter) {
            List<List<string>> data = new List<List<string>>();

            using (StreamReader reader = new StreamReader(path, Encoding.UTF8)) {

                string concatenatedLine = null;

                // These three values persist across lines so a quoted field can continue into the
                // following lines. quotesStart is the index where the quoted text begins on the
                // current line, or -1 if none is open.
                bool inQuotes = false;
                int quotesStart = -1;
                int quotesEnd = -1;

                string line;
                List<string> row = null;
                //Read file.
                while ((line = reader.ReadLine()) != null) {
                    // Marks the start index of the current unquoted field on this line.
                    int firstLetter = 0;

                    //Create new collection.
                    if (!inQuotes) {
                        // A new row starts only when the previous line did not end inside quotes.
                        // Continuation lines keep adding fields to the same row.
                        row = new List<string>();
                    }

                    int i = 0;
                    //Look for commas.
                    i = 0;
                    string prevCharacter = string.Empty;
                    for (; i < line.Length; i++) {
                        char curCharacter = line[i];

                        //Control of quotes.
                        if (curCharacter.Equals('\"') && !prevCharacter.Equals(@"\")) {
                            inQuotes = !inQuotes;
                        }

                        if (inQuotes && quotesStart == -1) {
                            //We want to include the comma.
                            if (concatenatedLine == string.Empty || concatenatedLine == null) {
                                quotesStart = i + 1;
                            } else {
                                quotesStart = 0;
                            }
                        }

                        // The closing quote completes the field, which is the buffered text plus
                        // the text up to the quote. The extra i++ skips the delimiter that
                        // follows, and firstLetter moves past it.
                        if (!inQuotes && (quotesStart != -1)) {
                            quotesEnd = i;
                            string completeText = concatenatedLine + line.Substring(quotesStart, (quotesEnd - quotesStart));

                            completeText = completeText.Replace("\\\"", "\"");
                            row.Add(completeText);
                            concatenatedLine = string.Empty;
                            quotesStart = -1;
                            quotesEnd = -1;
                            i++;
                            firstLetter = i + 1;
                        } else if (!inQuotes && i == line.Length - 1) {
                            bool endsWithDelimiter = line[i] == delimiter;
                            var lastToken = concatenatedLine + line.Substring(firstLetter, i - firstLetter + (endsWithDelimiter ? 0 : 1));
                            lastToken = lastToken.Replace("\\\"", "\"");
                            row.Add(lastToken);
                            if (endsWithDelimiter) {
                                row.Add(string.Empty);
                            }
                        } else if (!inQuotes && line[i] == delimiter) {
                            // The buffered text is prepended here as well. After a quoted field it
                            // has been reset to empty, so it adds nothing.
                            var token = concatenatedLine + line.Substring(firstLetter, i - firstLetter);
                            token = token.Replace("\\\"", "\"");
                            row.Add(token);
                            firstLetter = i + 1;
                        }

                        prevCharacter = curCharacter.ToString();
                    }

                    // The line ended outside quotes, so the row is complete and the buffer is
                    // cleared for the next row.
                    if (!inQuotes) {
                        //New Row
                        data.Add(row);
                        concatenatedLine = string.Empty;
                    } else {
                        if (concatenatedLine == null) {
                            concatenatedLine = string.Empty;
                        }
                        // The line ended inside a quoted field, so the text from the field start
                        // to the end of the line is buffered with a newline, and the field resumes
                        // on the next line.
                        if (quotesStart != -1) {
                            //The comma is between quotes.
                            concatenatedLine = concatenatedLine + line.Substring(quotesStart, (i - quotesStart)) + "\n";
                            quotesStart = -1;
                        } else {
                            concatenatedLine = concatenatedLine + line + "\n";
                        }
                    }
                }
            }

            return data;
        }
    }
}
