/*
 * Merges the game's translatable strings with per-group, per-language CSV files and writes the
 * files back. The Get methods gather definitions from the game database and, for scripts, by
 * reflection over the loaded assemblies. ImportEntriesWithName parses a group's file and lets
 * Reconstruct match each game ID to a row by ID or by identical source text. It checks English
 * rows against the game text, then rewrites the file with the import flag first. ImportBase
 * separately merges each language's base file with the shared internal file, and IO problems are
 * appended to the static warnings string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Linq;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Importer of files with prepared text translations to working translation files.
    /// </summary>
    public class TranslationsImporter
    {
        /// <summary>
        /// Written as the first line of every rewritten file and appended by WriteImportTag.
        /// ParseTranslationFile drops it because it has too few fields, and ImportBase filters it
        /// by value.
        /// </summary>
        public const string IMPORT_DONE_FLAG = "IMPORT DONE.";

        /// <summary>
        /// Accumulates messages across calls until ResetWarnings clears it.
        /// </summary>
        public static string warnings = string.Empty;
        /// <summary>
        /// Separator written between the three columns by ImportEntriesWithName; ImportBase always
        /// uses ';' regardless.
        /// </summary>
        public static char delimiter = ';';
        
        /// <summary>
        /// One row of a translation file: the game's source text in Klingon and the translated text
        /// in TrName, which is empty until filled.
        /// </summary>
        public struct EntryWithNameValue
        {
            public string Klingon;
            public string TrName;

            public EntryWithNameValue(string klingon, string TrName_)
            {
                Klingon = klingon;
                TrName = TrName_;
            }
        }
        /// <summary>
        /// Scrips refelection export.
        ///  - class has to be named with [Script] attribute to export [name] and [description]
        ///  - editable class field has to be named with [Script] attribute as well
        /// </summary>
        /// <returns>list of script names and discriptions</returns>
        public static IEnumerable<ITranslatableDataDefinition> GetScripts()
        {
            List<ITranslatableDataDefinition> items = new List<ITranslatableDataDefinition>();

            // Enabled game logic entries come first; reflected items follow in assembly and type
            // order.
            items.AddRange(g.DB.GameLogics.Where(x => !x.Disabled).Select(x => x).ToList());
            HashSet<string> scriptFieldIDs = new HashSet<string>();

            // Every type of every loaded assembly is scanned. Enums export their attributed
            // members; other types export themselves when they carry ScriptAttribute, plus their
            // attributed public fields and properties.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetLoadableTypes())
                {
                    if (type.IsEnum)
                    {
                        FieldInfo[] fields = type.GetFields();
                        String descrid, descrcs;
                        // Starting at index 1 means the first returned field is never examined.
                        // The value__ backing field is skipped by name, and only members with
                        // ScriptAttribute are exported.
                        for (int v = 1; v < fields.Length; v++)
                        {
                            if (fields[v].Name.Equals("value__"))
                                continue;

                            object[] objAttrs = fields[v].GetCustomAttributes(typeof(ScriptAttribute), false);
                            ScriptAttribute scriptAttr = objAttrs.Length > 0 ? (ScriptAttribute)objAttrs[0] : null;

                            if (scriptAttr == null)
                                continue;

                            // Enum names are the attribute's Name passed through
                            // BeautifyFieldName. Classes and members instead use the attribute's
                            // Name unchanged and beautify their own name only when the attribute's
                            // Name is null.
                            string name = CTools.BeautifyFieldName(scriptAttr.Name);
                            string description = scriptAttr.Description;

                            descrid = ScriptUtil.GetTranslatableEnumStringID(fields[v], ScriptUtil.StringType.Name);
                            descrcs = ScriptUtil.GetTranslatableEnumStringID(fields[v], ScriptUtil.StringType.Description);

                            // Each item pairs the name ID with the name and the description ID
                            // with the description, in that order.
                            items.Add(new SimpleTranslatableDefinition(new string[] {descrid, descrcs}, new string[] {name, description}));
                        }
                    }
                    else
                    {
                        ScriptAttribute scriptAttr = ReflectionUtil.GetAttribute<ScriptAttribute>(type, ignoreBaseClass: false);
                        if (scriptAttr != null)
                        {
                            string nameId, descrId;
                            nameId = ScriptUtil.GetTranslatableClassStringID(type, ScriptUtil.StringType.Name);
                            descrId = ScriptUtil.GetTranslatableClassStringID(type, ScriptUtil.StringType.Description);

                            string name = scriptAttr.Name ?? CTools.BeautifyFieldName(type.Name);
                            string description = scriptAttr.Description ?? string.Empty;
                            items.Add(new SimpleTranslatableDefinition(new string[] {nameId, descrId}, new string[] {name, description}));
                        }
                        FieldInfo[] fields = ReflectionUtil.GetPublicFields(type);
                        foreach (FieldInfo field in fields)
                        {
                            scriptAttr = ReflectionUtil.GetAttribute<ScriptAttribute>(field, ignoreBaseClass: false);
                            string nameId, descrId;
                            nameId = ScriptUtil.GetTranslatableFieldStringID(field, ScriptUtil.StringType.Name);
                            // scriptFieldIDs is shared across all types and by fields and
                            // properties alike. A member ID already met on an earlier type is not
                            // added again, so the first occurrence wins.
                            if (scriptAttr != null && !scriptFieldIDs.Contains(nameId))
                            {
                                scriptFieldIDs.Add(nameId);
                                descrId = ScriptUtil.GetTranslatableFieldStringID(field, ScriptUtil.StringType.Description);

                                string name = scriptAttr.Name ?? CTools.BeautifyFieldName(field.Name);
                                string description = scriptAttr.Description ?? string.Empty;
                                items.Add(new SimpleTranslatableDefinition(new string[] {nameId, descrId}, new string[] {name, description}));
                            }
                        }

                        // The parameterless GetProperties returns public properties, and they pass
                        // the same ID check as fields.
                        PropertyInfo[] properties = type.GetProperties();
                        foreach (PropertyInfo property in properties)
                        {
                            scriptAttr = ReflectionUtil.GetAttribute<ScriptAttribute>(property, ignoreBaseClass: false);
                            string nameId, descrId;
                            nameId = ScriptUtil.GetTranslatableFieldStringID(property, ScriptUtil.StringType.Name);
                            if (scriptAttr != null && !scriptFieldIDs.Contains(nameId))
                            {
                                scriptFieldIDs.Add(nameId);
                                descrId = ScriptUtil.GetTranslatableFieldStringID(property, ScriptUtil.StringType.Description);
                                string name = scriptAttr.Name ?? CTools.BeautifyFieldName(property.Name);
                                string description = scriptAttr.Description ?? string.Empty;
                                items.Add(new SimpleTranslatableDefinition(new string[] {nameId, descrId}, new string[] {name, description}));
                            }
                        }
                    }
                }
            }
            return items;
        }

        public static IList<ITranslatableDataDefinition> GetSpawnChains()
        {
            // Chains without a catalog name are already filtered out by EnumerateDefinitions.
            return SpawnChainGlobalization.EnumerateDefinitions().ToList();
        }

        public static IList<ITranslatableDataDefinition> GetEntities()
        {
            IEnumerable<ITranslatableDataDefinition> result = EntityGlobalization.EnumerateEntityDefinitions().ToList();
            // Enabled workstations are appended after the entity definitions in the same group.
            result = result.Concat(g.DB.Workstations.Where(x => !x.Disabled).Cast<ITranslatableDataDefinition>());
            return result.ToList();
        }

        public static IList<ITranslatableDataDefinition> GetActions()
        {
            List<ITranslatableDataDefinition> items = new List<ITranslatableDataDefinition>();
            // Actions and entity events form one group; disabled ones are left out of both.
            items.AddRange(g.DB.Actions.Where(x => !x.Disabled).Select(x => x).ToList());
            items.AddRange(g.DB.EntityEvents.Where(x => !x.Disabled).Select(x => x).ToList());
            return items;
        }

        public static IList<ITranslatableDataDefinition> GetBio()
        {
            List<ITranslatableDataDefinition> items = new List<ITranslatableDataDefinition>();
            // Biome areas and landscapes form one group; disabled ones are left out of both.
            items.AddRange(g.DB.BiomeAreas.Where(x => !x.Disabled).Select(x => x).ToList());
            items.AddRange(g.DB.Landscapes.Where(x => !x.Disabled).Select(x => x).ToList());
            return items;
        }

        public static IList<ITranslatableDataDefinition> GetTags()
        {
            List<ITranslatableDataDefinition> items = new List<ITranslatableDataDefinition>();
            // Every tag is taken, with no Disabled filter.
            foreach (TagInfo tag in g.DB.Tags)
                items.Add(tag);

            return items;
        }

        public static IList<ITranslatableDataDefinition> GetVoxels()
        {
            // Only enabled voxels are included.
            return g.DB.Voxels.Where(x => !x.Disabled).Select(x => (ITranslatableDataDefinition)x).ToList();
        }

        public static IList<ITranslatableDataDefinition> GetCatalogItemGroups()
        {
            // Every catalog item group is taken, with no filter.
            return g.DB.CatalogItemGroups.Select(x => (ITranslatableDataDefinition)x).ToList();
        }

        #region -------- CC translations importer ------------------------------------------------
        /// <summary>
        /// Constructs final dictionary of all translatable items for one group [Groups in game refers refer:
        /// events, actions, biom areas, entities(spawn elems), handlers, inventory slots, scripts and ...]
        /// </summary>
        /// <param name="itemsFromGameDB">All available items [events,actions, etc...] for translation</param>
        /// <param name="translatedItemsFromFile">Already translated items, klingon texts with english story IDs</param>
        /// <returns>List of all translatable items for one group</returns>
        private static IDictionary<string, EntryWithNameValue> Reconstruct(IEnumerable<ITranslatableDataDefinition> itemsFromGameDB, IDictionary<string, EntryWithNameValue> translatedItemsFromFile)
        {
            // Each string of each game entry is keyed by its game ID. A file row with the same ID
            // supplies both columns, replacing the game text. A new ID takes the translation of
            // any file row with identical source text, so a renamed ID keeps its translation. For
            // example, game ID X with text Sword, no row X, but a row Y;Sword;Espada gives
            // X;Sword;Espada. File rows whose ID no game entry produces are dropped.
            SortedDictionary<string, EntryWithNameValue> resultItems = new SortedDictionary<string, EntryWithNameValue>();
            foreach (ITranslatableDataDefinition gameEntry in itemsFromGameDB)
            {
                if (gameEntry == null)
                {
                    continue;
                }
                for (int idIndex = 0; idIndex < gameEntry.GetTranslatableStringCount(); idIndex++)
                {
                    string gameId = gameEntry.GetTranslatableID(idIndex);
                    string klingonName = gameEntry.GetTranslatableString(idIndex);
                    string trName = string.Empty;

                    // A null or empty game string produces no row, even when the file has one for
                    // that ID.
                    if (string.IsNullOrEmpty(klingonName))
                    {
                        continue;
                    }

                    if (!translatedItemsFromFile.ContainsKey(gameId))
                    {
                        // Linear scan over every file row; the first row with equal source text,
                        // in the file dictionary's sorted key order, wins.
                        foreach (EntryWithNameValue entry in translatedItemsFromFile.Values)
                        {
                            if (entry.Klingon == klingonName)
                            {
                                trName = entry.TrName;
                                break;
                            }
                        }
                    }
                    else
                    {
                        klingonName = translatedItemsFromFile[gameId].Klingon;
                        trName = translatedItemsFromFile[gameId].TrName;
                    }

                    // A repeated ID keeps its first row, and the warning lists every ID of that
                    // entry, not just the repeated one.
                    if (resultItems.ContainsKey(gameId))
                    {
                        for (int idIndex1 = 0; idIndex1 < gameEntry.GetTranslatableStringCount(); idIndex1++)
                        {
                            Debug.LogWarning("Duplicate ID in game DB found: " + gameEntry.GetTranslatableID(idIndex1));
                        }
                    }
                    else
                    {
                        resultItems.Add(gameId, new EntryWithNameValue(klingonName, trName));
                    }
                }
            }

            return resultItems;
        }

        #region -------- helper methods ------------------

        /// <summary>
        /// Parses import/translation file
        /// </summary>
        /// <param name="filename">File with translation</param>
        /// <returns>dictionary of parsed translation keys and values</returns>
        private static IDictionary<string, EntryWithNameValue> ParseTranslationFile(string filename)
        {
            // Reads the file line by line, drops every double quote and keeps only lines that
            // split into exactly three fields: ID, source text and translation. The first row for
            // an ID wins. The flag line and any line whose text contains a separator are therefore
            // ignored. A missing file gives an empty dictionary and a warning, so the file is then
            // written from game data alone.
            SortedDictionary<string, EntryWithNameValue> resultItems = new SortedDictionary<string, EntryWithNameValue>();
            try
            {
                StreamReader reader = new StreamReader(filename);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Replace("\"", string.Empty);
                    // Splitting on both characters keeps ';' files readable whatever delimiter is
                    // set to.
                    string[] data = line.Split(new char[] {';', delimiter});
                    if (data.Length == 3)
                    {
                        string id = data[0];
                        string kl = data[1];
                        string trName = data[2];

                        if (!resultItems.ContainsKey(id))
                        {
                            resultItems.Add(id, new EntryWithNameValue(kl, trName));
                        }
                    }
                }
                reader.Close();
            }
            catch (FileNotFoundException e)
            {
                LogWarning(e.Message + "\n(not necessarily a problem, new file will be created)");
            }
            catch (IOException e)
            {
                LogWarning(e.Message);
            }
           

            return resultItems;
        }

        /// <summary>
        /// Serves for CZ localization correction. Empties CZ columns for all translation entries which
        /// KL translation was changed since lastly imported.
        /// </summary>
        /// <param name="itemsFromGameDB">Entries [spawn elems, handlers...] from game DB</param>
        /// <param name="translatedItemsFromFile">Entries [spawn elems, handlers...] from translation file</param>
        /// <returns>List of all entries for group which KL translation differs from previously imported and verified</returns>
        private static IDictionary<string, string> FindDifferencesInKlingon(IEnumerable<ITranslatableDataDefinition> itemsFromGameDB, IDictionary<string, EntryWithNameValue> translatedItemsFromFile, string groupname)
        {
            // Compares each game string with the translated column of the row with the same ID and
            // reports rows whose non-empty translation differs. ImportEntriesWithName passes the
            // reconstructed English rows, so this flags stored English that no longer equals the
            // game text. For example, game text Iron Sword against row X;Sword;Sword reports X
            // with Sword. The result maps ID to stored translation. Every game string is compared
            // with every row.
            Dictionary<string, string> resultItems = new Dictionary<string, string>();

            //list of id there previously wasn't translated
            Dictionary<string, EntryWithNameValue> valuesAddedInKlingon = new Dictionary<string, EntryWithNameValue>();
            // The previous log for this group is removed first, so a run with no differences
            // leaves no log behind.
            string path = Application.dataPath + "/Local/Resources/Translations/Logs/log_import_" + groupname + ".txt";
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            foreach (ITranslatableDataDefinition gameEntry in itemsFromGameDB)
            {
                foreach (KeyValuePair<string, EntryWithNameValue> fileEntry in translatedItemsFromFile)
                {
                    for (int idIndex = 0; idIndex < gameEntry.GetTranslatableStringCount(); idIndex++)
                    {
                        string gameId = gameEntry.GetTranslatableID(idIndex);
                        string klingonName = gameEntry.GetTranslatableString(idIndex);

                        if (string.IsNullOrEmpty(klingonName))
                        {
                            continue;
                        }
                        if (gameId == fileEntry.Key)
                        {
                            if (klingonName != fileEntry.Value.TrName)
                            {
                                if (fileEntry.Value.TrName != string.Empty && !resultItems.ContainsKey(gameId))
                                {
                                    // An ID listed twice in the game definitions is reported once;
                                    // the first occurrence wins.
                                    valuesAddedInKlingon.Add(gameId, new EntryWithNameValue(klingonName, fileEntry.Value.TrName));
                                    resultItems.Add(gameId, fileEntry.Value.TrName);
                                }
                            }
                        }
                    }
                }
            }

            // Each difference becomes one log line naming the group, ID, current game text and
            // stored English.
            if (valuesAddedInKlingon.Count > 0)
            {
                EnsureLogsDirectoryExists();
                StreamWriter logs = new StreamWriter(path, false, System.Text.Encoding.UTF8);

                foreach (KeyValuePair<string, EntryWithNameValue> entry in valuesAddedInKlingon)
                {
                    logs.WriteLine("Verified English in {0} differs from Klingon. ID: {1}; Klingon: {2}; English: {3}", groupname, entry.Key, entry.Value.Klingon, entry.Value.TrName);
                }
                logs.Close();
            }

            return resultItems;
        }

        public static void EnsureLogsDirectoryExists()
        {
            // Called before the log file is opened, so the writer has an existing folder.
            if (!Directory.Exists(Application.dataPath + "/Local/Resources/Translations/Logs/"))
            {
                Directory.CreateDirectory(Application.dataPath + "/Local/Resources/Translations/Logs/");
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Performs importing of base translation the way it's called in the editor - should be removed when Cs and Ds become available.
        /// </summary>
        #region Base translations ------------------------------
        public static void ImportBase()
        {
            // For each language, the base file is merged with the shared internal file. Every ID
            // in the internal file keeps its first text column, and its second column is replaced
            // by the language file's third column when that ID exists there. The result, flag
            // first, overwrites the language's base file. For en it also overwrites the internal
            // file, so languages handled afterwards read the rewritten internal file.
            List<string> languageNames = CLanguages.LanguageNames;
            foreach (string language in languageNames)
            {
                string normalTranslationPath = Application.dataPath + System.IO.Path.AltDirectorySeparatorChar + "Local/Resources/Translations/" + "Base_" + language +".csv";
                string internalTranslationPath = Application.dataPath + System.IO.Path.AltDirectorySeparatorChar + "Local/Resources/Translations/" + "Base_" + "internal.csv";

                // headerid - cz trans
                Dictionary<string, string> czTranslation = new Dictionary<string, string>();
                Dictionary<string, Tuple<string, string>> endTranslation = new Dictionary<string, Tuple<string, string>>();
                Dictionary<string, Tuple<string, string>> cleanTranslation = new Dictionary<string, Tuple<string, string>>();
                
                // A missing file ends the whole method, so later languages in the list are not
                // processed either.
                if (!System.IO.File.Exists(normalTranslationPath) || !System.IO.File.Exists(internalTranslationPath))
                {
                    Debug.LogWarningFormat("Required file doesn't exist. Check {0} or {1} ", normalTranslationPath, internalTranslationPath);
                    return;
                }

                string[] lines = System.IO.File.ReadAllLines(normalTranslationPath);
                // Lines with fewer than three fields and the import marker are skipped; the third
                // field is taken.
                czTranslation = lines.Select(line => line.Split(';'))
                    .Where(x => x.Length > 2 && x[0] != IMPORT_DONE_FLAG)
                    .ToDictionary(data => data[0].Trim('"'), data => data[2].Trim('"'));

                lines = System.IO.File.ReadAllLines(internalTranslationPath);
                // Every internal line except the flag needs at least three fields, and
                // ToDictionary throws on a repeated ID here and in the language file above.
                endTranslation = lines.Select(line => line.Split(';'))
                    .Where(x => x[0] != IMPORT_DONE_FLAG)
                    .ToDictionary(data => data[0].Trim('"'), data => Tuple.Create(data[1].Trim('"'), data[2].Trim('"')));


                List<string> unionListOfKeys = new List<string>(endTranslation.Keys);
                foreach (string id in unionListOfKeys)
                {
                    if (czTranslation.ContainsKey(id))
                    {
                        cleanTranslation.Add(id,Tuple.Create(endTranslation[id]._1, czTranslation[id]));
                    }
                    else
                    {
                        cleanTranslation.Add(id, endTranslation[id]);
                    }
                }

                // Rows follow the merged dictionary's enumeration order, joined with ';' and ended
                // with a newline before the flag is put in front.
                string fileContent = string.Join(Environment.NewLine, cleanTranslation.Select(d => d.Key + ";" + d.Value._1 + ";" + d.Value._2).ToArray());
                fileContent += Environment.NewLine;
                fileContent = IMPORT_DONE_FLAG + Environment.NewLine + fileContent;
            
                System.IO.File.WriteAllText(normalTranslationPath, fileContent);
                if (language == "en")
                {
                    System.IO.File.WriteAllText(internalTranslationPath, fileContent);
                }
            }
        }
        #endregion
        /// <summary>
        /// Reads translation file
        /// </summary>
        /// <param name="groupName">Group name</param>
        /// <param name="entries">Item definitions for importing/translating</param>
        /// <param name="language">Language to import/translate</param>
        public static void ImportEntriesWithName(string groupName, IEnumerable<ITranslatableDataDefinition> entries, string language, bool externalText = false)
        {
            // Internal texts live in the project's Translations folder and external ones under
            // LanguageManager.LocalizationPath. Both are named group_language.csv, so groupName
            // Tags with language de gives Tags_de.csv.
            string filepath = string.Empty;
            if (!externalText)
            {
                filepath = Application.dataPath + "/Local/Resources/Translations/" + groupName + "_" + language + ".csv";
            }
            else
            {
                filepath = LanguageManager.LocalizationPath + Path.DirectorySeparatorChar + groupName + "_" + language + ".csv";
            }
            
            IDictionary<string, EntryWithNameValue> translatedItemsFromFile = ParseTranslationFile(filepath);


            try
            {
                IDictionary<string, EntryWithNameValue> resultItems = Reconstruct(entries, translatedItemsFromFile);

                // Only English is checked, compared case-insensitively, and the check only logs;
                // what is written is unchanged.
                if (language.ToLower() == "en")
                {
                    IDictionary<string, string> updatedEntries = FindDifferencesInKlingon(entries, resultItems, groupName);
                    if (updatedEntries.Count > 0)
                    {
                        Debug.Log("There were some inconsistencies between Klingon and English in " + groupName + ". Please see import logs in Resources\\Translations\\Logs folder.");
                    }
                }

                // The file is fully rewritten: the flag line, then one ID;source;translation row
                // per ID in sorted ID order, which ParseTranslationFile reads back next time.
                StreamWriter writer = new StreamWriter(filepath, false, System.Text.Encoding.UTF8);
                writer.WriteLine(IMPORT_DONE_FLAG);
                foreach (var keyValue in resultItems)
                {
                    writer.WriteLine(keyValue.Key + delimiter + keyValue.Value.Klingon + delimiter + keyValue.Value.TrName);
                }
                writer.Close();
            }
            catch (IOException e)
            {
                // Failures opening or writing the file are only recorded through LogWarning, so
                // the caller carries on.
                LogWarning(e.Message + "\n(the file is probably already open in some program)");
            }
        }

        /// <summary>
        /// Reads the last line from localisation text file - should serve as a mark for its modification
        /// </summary>
        /// <param name="filePath">Path to localisation file</param>
        /// <returns>Last line from localisation file</returns>
        public static string ReadLastLine(string filePath)
        {
            // Reads the whole file; an empty file makes Last throw.
            string[] lines = System.IO.File.ReadAllLines(filePath);
            return lines.Last();
        }

        public static string ReadFirstLine(string filePath)
        {
            // Reads the whole file; an empty file makes First throw.
            string[] lines = System.IO.File.ReadAllLines(filePath);
            return lines.First();
        }

        /// <summary>
        /// Writes a special tag - mark for already imported csv
        /// </summary>
        /// <param name="filePath">Path to the file where the tag should be written</param>
        public static void WriteImportTag(string filePath)
        {
            // Opened in append mode, so the flag lands after existing content as the last line,
            // which ReadLastLine can then return.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(filePath, true))
            {
                file.WriteLine(IMPORT_DONE_FLAG);
            }
        }

        public static void LogWarning(string s)
        {
            // Each message gets its own newline and stays until ResetWarnings empties the string.
            warnings += s + "\n";
        }
        public static void ResetWarnings()
        {
            warnings = string.Empty;
        }
    }
}
