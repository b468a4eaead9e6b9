/*
 * Keeps an in-memory registry of saved games and scenarios, loads it from the user's Documents
 * save folders, and writes, renames, clones, deletes and backs up those saves. Two maps share the
 * same save-data objects: _cachedSaveData maps each settings object to its save data, and
 * _diskSaves maps each file location to that same save-data object, so a settings object finds its
 * file through its save data. InitSaves must run before the other calls. It moves saves out of
 * older folders, resets both maps, adds the built-in scenarios from resources, then scans the
 * Scenarios folder and the plays folder. Every disk write goes through SaveToDiskUntyped, which
 * reuses a known file or makes a new unique file name.
 */
using Base.Assets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using ylands;
using ylands.legacy;

namespace ylands.persistence
{
    public class YSaveManager
    {
        /// <summary>
        /// Length of both recent-save arrays. BackupSaves also compares the number of backup
        /// folders against it and prunes one folder when there are more than five.
        /// </summary>
        private const int RecentSaveCount = 5;
        public const string ContinuePlayerSettings = "Continue";
        public const string ContinuePlayerSettingsMainDirectory = "ContinueMain";
        public const string SettingsFileName = "SettingsData.dat";

        /// <summary>
        /// Backing field for Instance, created on first access.
        /// </summary>
        private static YSaveManager m_saveManager;
        /// <summary>
        /// Built-in scenarios parsed from resources. It stays null until the first
        /// LoadBuiltInScenarios call, then keeps the same settings instances across forced
        /// re-inits. The GetCreative/Explore/TutorialScenario lookups read only this map.
        /// </summary>
        private Dictionary<ScenarioSettings, ScenarioSaveData> _builtInScenarioCache;
        /// <summary>
        /// Keys are YlandSettings or ScenarioSettings objects and values are the matching
        /// YlandSaveData or ScenarioSaveData. The typed getters split them with OfType. Every
        /// access locks on the dictionary itself, and InitSaves replaces the instance.
        /// </summary>
        private Dictionary<object, object> _cachedSaveData;

        /// <summary>
        /// Older folder names under the root. Plays files (.ylandsgame) found there are moved into
        /// PlaysDirectory, but only while that folder does not exist yet.
        /// </summary>
        private string[] HistoryPlaysDirectories = new string[]
        {
            "Games"
        };

        /// <summary>
        /// The empty name stands for the root folder itself, so loose .yland files in the root are
        /// moved into Scenarios. The empty check in CopySavesFromOldDirectories keeps the root from
        /// being deleted.
        /// </summary>
        private string[] HistoryScenariosDirectories = new string[]
        {
            ""
        };

        /// <summary>
        /// Filled newest first by SelectRecentSaves, with unused slots set to null.
        /// GetLastPlayedGameData stops at the first null slot.
        /// </summary>
        public YlandSettings[] m_recentPlaySaves = new YlandSettings[RecentSaveCount];
        /// <summary>
        /// Same layout as m_recentPlaySaves, but built-in scenarios are never placed here.
        /// </summary>
        public ScenarioSettings[] m_recentEditSaves = new ScenarioSettings[RecentSaveCount];

        /// <summary>
        /// Fixed Guids that the lookup methods below compare against to find the built-in tutorial,
        /// explore and creative entries.
        /// </summary>
        public static readonly Guid TutorialGuid = new Guid("01cdabcd-abcd-abcd-abcd-abcdabcdabcd");
        public static readonly Guid ExploreGuid = new Guid("02cdabcd-abcd-abcd-abcd-abcdabcdabcd");
        public static readonly Guid CreativeGuid = new Guid("03cdabcd-abcd-abcd-abcd-abcdabcdabcd");

        public static readonly Guid PiratesGuid = new Guid("29e55bd0-bdd5-49e6-9bb1-c18947fdd75f");
        public static readonly Guid SantaFactoryGuid = new Guid("2247c267-c47f-49e3-bba6-f656e0fadeaa");
        public static readonly Guid FunfairGuid = new Guid("7e8b61a5-ac7e-4550-bd03-d67f15d0c40d");
        /// <summary>
        /// A scenario file whose name is "YLAND 17" and whose Guid equals this value is deleted
        /// from disk by AddScenarioOrGameFromDisk instead of being loaded.
        /// </summary>
        public static readonly Guid Yland17Guid = new Guid("8d4db997-ec07-41ba-9c9a-212ac3243fb8");

        /// <summary>
        /// File extension for game saves. It is used both when making new file names and when
        /// filtering files during folder migration.
        /// </summary>
        public const string PlaysSufix = ".ylandsgame";

        /// <summary>
        /// Subfolder of RootSaveFolder that holds scenario files with the ScenarioSufix extension.
        /// </summary>
        public const string ScenarioDirectory = "Scenarios";
        public const string ScenarioSufix = ".yland";

        /// <summary>
        /// Subfolder of RootSaveFolder that BackupGameSave and BackupScenarioSave copy single files
        /// into. It is separate from the AppData backups made by BackupSaves.
        /// </summary>
        public static string CorruptedSavesBackupDirectory = "Backup";
        public static string ApplicationDataPath = Application.dataPath;

        /// <summary>
        /// Only Instance calls this constructor. It starts with an empty cache so the getters work
        /// before InitSaves, but _builtInScenarioCache is still null at that point.
        /// </summary>
        private YSaveManager()
        {
            _cachedSaveData = new Dictionary<object, object>();
        }

        /// <summary>
        /// Pairs a RecentPlayType with either a YlandSaveData or a ScenarioSaveData in Data. Every
        /// accessor reloads settings from that save data on each call instead of caching them.
        /// </summary>
        public struct RecentPlayData
        {
            public RecentPlayType Type;
            public object Data;
            /// <summary>
            /// False when no save was found, which includes a default-constructed struct.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return Data != null;
                }
            }

            /// <summary>
            /// A saved game returns its own settings. A scenario returns the settings of its
            /// embedded exact yland, or null when the scenario world holds another kind of data.
            /// </summary>
            public YlandSettings GetYlandSettings()
            {
                if (IsSavedGame)
                {
                    return ((YlandSaveData)Data).LoadSettings();
                }
                else
                {
                    ScenarioSaveData data = Data as ScenarioSaveData;
                    ScenarioWorld loadScenarioWorld = data.LoadScenarioWorld();
                    if (loadScenarioWorld.YlandDataType == ScenarioWorld.DataType.EXACT_YLAND)
                    {
                        return loadScenarioWorld.ExactYland.LoadSettings();
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Returns null when Data is a scenario or when Data is null.
            /// </summary>
            public MinimalWorldInfo GetMinimalWorldInfo()
            {
                YlandSaveData data = Data as YlandSaveData;
                if (data != null)
                {
                    return data.LoadMinimalWorldInfo();
                }
                return null;
            }

            public ScenarioSettings GetScenarioSettings()
            {
                ScenarioSaveData data = Data as ScenarioSaveData;
                if (data != null)
                {
                    return data.LoadScenarioSettings();
                }
                return null;
            }

            /// <summary>
            /// Deserializes the settings again on each access. Returns an empty string when Data is
            /// neither save type.
            /// </summary>
            public string Name
            {
                get
                {
                    if (Data is YlandSaveData)
                    {
                        return ((YlandSaveData)Data).LoadSettings().mName;
                    }
                    else if (Data is ScenarioSaveData)
                    {
                        return ((ScenarioSaveData)Data).LoadScenarioSettings().Name;
                    }
                    return string.Empty;
                }
            }

            public bool IsSavedGame
            {
                get
                {
                    return Data is YlandSaveData;
                }
            }

            /// <summary>
            /// This is simply the negation of IsSavedGame, so a struct with null Data also reports
            /// as a scenario. Check IsValid first.
            /// </summary>
            public bool IsScenario
            {
                get
                {
                    return !IsSavedGame;
                }
            }
        }

        /// <summary>
        /// Read from the SaveFolder config key on each access, with SaveGames as the default. The
        /// result is a subfolder name that is resolved against RootSaveFolder.
        /// </summary>
        public static string PlaysDirectory
        {
            get
            {
                return GameConfig.GetString("SaveFolder", "SaveGames");
            }
        }

        /// <summary>
        /// Gets the list of currently cached saves. This list is filled by saves loaded during initialization allong with any Ylands
        /// that was created during runtime, that registers them using <see cref="RegisterNewSaveData(YlandSaveData)"/>.
        /// </summary>
        public List<YlandSettings> AllSaveGames
        {
            get
            {
                // Returns a snapshot list taken under the lock, so callers can iterate it while
                // other code changes the cache.
                lock (_cachedSaveData)
                {
                    return _cachedSaveData.Keys.OfType<YlandSettings>().ToList();
                }
            }
        }

        /// <summary>
        /// Gets the list of currently cached scenarios. This list is filled by scenarios loaded during initialization allong with any
        /// Scenario that was created during runtime, that registers them using <see cref="RegisterNewScenarioData(ScenarioSaveData)"/>.
        /// </summary>
        public List<ScenarioSettings> AllScenarioSettings
        {
            get
            {
                lock (_cachedSaveData)
                {
                    return _cachedSaveData.Keys.OfType<ScenarioSettings>().ToList();
                }
            }
        }

        /// <summary>
        /// Gets the latest version of scenario settings with the specified guid. This version can differ from the version stored in <see cref="ScenarioWorld"/>
        /// that was loaded from save file.
        /// </summary>
        public ScenarioSettings GetScenarioSetting(Guid guid)
        {
            lock (_cachedSaveData)
            {
                // Linear scan over the cache keys. Returns the first scenario with that Guid, or
                // null when none matches.
                return _cachedSaveData.Keys.OfType<ScenarioSettings>().FirstOrDefault(x => x.Guid == guid);
            }
        }

        /// <summary>
        /// Removes the saved data described by the settings. This only removes the data from in-memory cache. It does not influence the settings in file system.
        /// Use <see cref="DeleteSave(YlandSettings)"/> to remove it from files system.
        /// </summary>
        public bool RemoveSaveData(YlandSettings settings)
        {
            return RemoveCachedData(settings, false);
        }

        /// <summary>
        /// Removes the settings key, then removes the disk entry whose value is the same save-data
        /// object and, if asked, deletes its file. Returns true whenever the key was cached, even
        /// if no disk entry existed. This holds the cache lock while taking the disk lock, so
        /// nested locking added elsewhere should keep that order.
        /// </summary>
        private bool RemoveCachedData(object settings, bool deleteDiskFile)
        {
            lock (_cachedSaveData)
            {
                object savedata;
                if (_cachedSaveData.TryGetValue(settings, out savedata))
                {
                    _cachedSaveData.Remove(settings);
                    RemoveCachedDiskData(savedata, deleteDiskFile);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Finds the disk entry by the identity of the save-data object. A failed file delete is
        /// only logged, and the entry is still removed from _diskSaves.
        /// </summary>
        private bool RemoveCachedDiskData(object savedata, bool deleteDiskFile)
        {
            lock (_diskSaves)
            {
                // The == here compares two object-typed values, so it is a reference comparison.
                // When nothing matches, FirstOrDefault returns a default pair whose Key and Value
                // are both null.
                var diskData = _diskSaves.FirstOrDefault(x => x.Value == savedata);
                if (diskData.Value != null)
                {
                    if (deleteDiskFile)
                    {
                        try
                        {
                            File.Delete(diskData.Key.SavePath);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                    _diskSaves.Remove(diskData.Key);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the cached scenario save data. If the given instance of <see cref="ScenarioSettings"/> is not cached, the cached scenario
        /// with the same <see cref="ScenarioSettings.Guid"/> is used instead.
        /// </summary>
        /// <param name="scenario">Parameter determines for which scenario to retrieve the save data.</param>
        /// <returns>Returns the save data for the scenario settings parameter, or <c>null</c> if there is none.</returns>
        public ScenarioSaveData GetScenarioSaveData(ScenarioSettings scenario)
        {
            var save = GetSaveDataUntyped(scenario) as ScenarioSaveData;
            if (save == null)
            {
                // Falls back to the cached settings instance with the same Guid, for callers that
                // hold a different ScenarioSettings object that is not itself a cache key.
                scenario = GetScenarioSetting(scenario.Guid);
                if (scenario != null)
                {
                    return GetSaveDataUntyped(scenario) as ScenarioSaveData;
                }
            }
            return save;
        }

        /// <summary>
        /// Gets the list of all the Yland settings that share <see cref="YlandSettings.mScenarioGuid"/> with the specified scenario.
        /// </summary>
        /// <param name="scenario">The scenario to search for.</param>
        /// <returns>List of all instances of <see cref="YlandSettings"/> where the scenario guid matches.</returns>
        public List<YlandSettings> GetAllGamesFromScenario(ScenarioSettings scenario)
        {
            lock (_cachedSaveData)
            {
                // Matches games by their mScenarioGuid field and returns a new list built under
                // the lock.
                return new List<YlandSettings>(_cachedSaveData.Keys.OfType<YlandSettings>().Where(x => x.mScenarioGuid == scenario.Guid));
            }
        }

        /// <summary>
        /// Gets the <see cref="YlandSaveData"/> from cache. If the Ylands were not found in the world cache <c>null</c> is returned.
        /// The instance can be from a save file or it can be created during runtime using <see cref="RegisterNewSaveData(YlandSaveData)"/>.
        /// </summary>
        public YlandSaveData GetSaveData(YlandSettings settings)
        {
            return GetSaveDataUntyped(settings) as YlandSaveData;
        }

        /// <summary>
        /// Returns null when the key is missing, because TryGetValue sets the out value to null. A
        /// null argument makes the dictionary throw ArgumentNullException.
        /// </summary>
        private object GetSaveDataUntyped(object settings)
        {
            lock (_cachedSaveData)
            {
                object saveData;
                _cachedSaveData.TryGetValue(settings, out saveData);
                return saveData;
            }
        }

        /// <summary>
        /// Determines if save data for the given Ylands does exist.
        /// </summary>
        /// <param name="settings">Ylands the data should be loaded for.</param>
        /// <returns>Returns <c>true</c> if data for the settings exist. Otherwise returns <c>false</c>.</returns>
        public bool SaveDataExists(YlandSettings settings)
        {
            return GetSaveDataUntyped(settings) != null;
        }

        public static YSaveManager Instance
        {
            get
            {
                // Created lazily on first access. The cache stays empty until InitSaves runs.
                if (m_saveManager == null)
                {
                    m_saveManager = new YSaveManager();
                }
                return m_saveManager;
            }
        }

        /// <summary>
        /// Works in two stages. Any failure while parsing the image or its settings logs the error
        /// and returns false, and the caller then skips the file. A failure while decoding the map
        /// or screenshot textures is only logged, and the method still returns true with the
        /// textures that did load. For example, if the map texture loads but the screenshot throws,
        /// mTexture2D is set and mScreenshot is left without its image.
        /// </summary>
        private bool ExtractGameFromImage(SegmentedFile.Image image, string logName, out YlandSettings settings, out YlandSaveData saveData)
        {
            settings = null;
            saveData = null;
            try
            {
                saveData = new YlandSaveData();
                saveData.FromImage(image);
                settings = saveData.LoadSettings();
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Save file '{0}' is corrupted: {1}", logName, ex.StackTrace);
                return false;
            }

            try
            {
                var block = saveData.MapPngBytes.GetAsZeroBasedBlock();
                // The 4x4 size is a placeholder, because LoadImage resizes the texture to the size
                // of the decoded image. LoadImage takes a plain byte array, so the converted
                // block's Array is passed, and the converted block then replaces the original
                // field.
                settings.mTexture2D = new Texture2D(4, 4);
                settings.mTexture2D.LoadImage(block.Array);
                saveData.MapPngBytes = block;

                var screenshotBlock = saveData.ScreenshotJPGBytes.GetAsZeroBasedBlock();
                settings.mScreenshot = new Texture2D(4, 4);
                settings.mScreenshot.LoadImage(screenshotBlock.Array);
                saveData.ScreenshotJPGBytes = screenshotBlock;
            }
            catch (Exception ex)
            {
                Debug.Log("Missing map texture for " + logName + " " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Copies the whole save-game and scenario folders into a new folder under
        /// AppData/Ylands/Backup. The folder is named "&lt;major&gt;.&lt;minor&gt;_yyyyMMdd_HHmm"
        /// from GameVersion and the local time. EnsureDirExists runs first so the source folders
        /// exist and have already been migrated. Only DirectoryNotFoundException from a copy is
        /// caught, so any other IO error propagates to the caller.
        /// </summary>
        public void BackupSaves()
        {
            EnsureDirExists();
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Ylands/";
            string date = DateTime.Now.ToString("yyyyMMdd_HHmm");
            string saveBackupPathBase = path + "/Backup/";

            string pathToSavesGames =
                saveBackupPathBase + GameVersion.CurrentVersionMajor + "." + GameVersion.CurrentVersionMinor + "_" + date + "/SaveGames/";
            string pathToScenarios =
                saveBackupPathBase + GameVersion.CurrentVersionMajor + "." + GameVersion.CurrentVersionMinor + "_" + date + "/Scenarios/";

            // Two calls within the same minute build the same folder name, so the second call
            // copies into the folder that already exists.
            if (Directory.Exists(saveBackupPathBase) == false)
            {
                Directory.CreateDirectory(saveBackupPathBase);
            }
            if (Directory.Exists(pathToSavesGames) == false)
            {
                Directory.CreateDirectory(pathToSavesGames);
            }
            if (Directory.Exists(pathToScenarios) == false)
            {
                Directory.CreateDirectory(pathToScenarios);
            }

            string[] dirs = Directory.GetDirectories(saveBackupPathBase);
            int pom = dirs.Count();

            // Runs after the new folder is created and deletes at most one folder per call. The
            // folder removed is the first one in string order of its full path, meaning it is
            // compared by the version text first and then by the timestamp. For example, six
            // folders on the same version lose the one with the earliest timestamp.
            if (pom > RecentSaveCount)
            {
                dirs = dirs.OrderBy(x => x).ToArray();
                Directory.Delete(dirs[0], true);
            }

            string dirGame = GetSaveFolderPath(PlaysDirectory);
            string dirScenario = GetSaveFolderPath(ScenarioDirectory);

            try
            {
                FileUtils.CopyDirectory(dirGame, pathToSavesGames, true);
            }
            catch (DirectoryNotFoundException ex)
            {
                Debug.LogError(ex.Message);
            }
            
            try
            {
                FileUtils.CopyDirectory(dirScenario, pathToScenarios, true);
            }
            catch (DirectoryNotFoundException ex)
            {
                Debug.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Same two-stage pattern as ExtractGameFromImage, but the out saveData is non-null even
        /// when the method fails. LoadScenarioWorld and the settings load for an exact yland sit
        /// outside any try block, so their exceptions reach the caller. Both callers catch them and
        /// log.
        /// </summary>
        private static bool ExtractScenarioFromImage(SegmentedFile.Image image, string logName, out ScenarioSettings settings, out ScenarioSaveData saveData)
        {
            settings = null;
            saveData = new ScenarioSaveData();
            try
            {
                saveData.FromImage(image);
                settings = saveData.LoadScenarioSettings();
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Save file '{0}' is corrupted: {1}", logName, ex.StackTrace);
                return false;
            }

            try
            {
                var block = saveData.IconPngBytes.GetAsZeroBasedBlock();
                settings.mIcon = new Texture2D(4, 4);
                settings.mIcon.LoadImage(block.Array);
                saveData.IconPngBytes = block;
            }
            catch (Exception ex)
            {
                Debug.Log("Missing icon texture for " + logName + " " + ex.Message);
            }

            ScenarioWorld loadScenarioWorld = saveData.LoadScenarioWorld();
            if (loadScenarioWorld.YlandDataType == ScenarioWorld.DataType.EXACT_YLAND)
            {
                YlandSettings yland = loadScenarioWorld.ExactYland.LoadSettings();

                try
                {
                    var block = loadScenarioWorld.ExactYland.MapPngBytes.GetAsZeroBasedBlock();
                    yland.mTexture2D = new Texture2D(4, 4);
                    yland.mTexture2D.LoadImage(block.Array);
                    yland.mScreenshot = yland.mTexture2D;
                }
                catch (Exception ex)
                {
                    Debug.Log("Missing map texture for " + logName + " " + ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a new scenario from current builtin base and registers it for usage
        /// </summary>
        public ScenarioSettings AddEmptyWorldScenario()
        {
            ScenarioSettings scenario;
            ScenarioSaveData saveData;
            LoadScenarioFromResources("ScenarioBases/EMPTYWORLDBASE.yland", out scenario, out saveData);

            scenario.Name = LanguageManager.Instance.GetTextValue("general.defaultScenarioName");
            scenario.Description = string.Empty;
            scenario.Builtin = false;
            scenario.AuthorBiAccount = Credentials.Id;
            scenario.AuthorNickName = Credentials.UserName;

            saveData.SerializeScenarioSettings(scenario);
            RegisterNewScenarioData(saveData);

            return scenario;
        }

        /// <summary>
        /// Parses the three preset resources only on the first call, and skips any resource that
        /// fails to load. Later calls, such as a forced InitSaves, copy the same instances into the
        /// new cache, so settings objects that callers already hold stay valid as keys.
        /// </summary>
        private void LoadBuiltInScenarios(string mainDirectory)
        {
            if (_builtInScenarioCache == null)
            {
                _builtInScenarioCache = new Dictionary<ScenarioSettings, ScenarioSaveData>();
                ScenarioSaveData data;
                ScenarioSettings scenario;
                if (LoadScenarioFromResources("PresetGames/LEARN.yland", out scenario, out data))
                {
                    _builtInScenarioCache[scenario] = data;

                }
                if (LoadScenarioFromResources("PresetGames/CREATE.yland", out scenario, out data))
                {
                    _builtInScenarioCache[scenario] = data;
                }
                if (LoadScenarioFromResources("PresetGames/EXPLORE.yland", out scenario, out data))
                {
                    _builtInScenarioCache[scenario] = data;
                }
            }

            lock (_cachedSaveData)
            {
                foreach (var entry in _builtInScenarioCache)
                {
                    _cachedSaveData[entry.Key] = entry.Value;
                }
            }
        }

        /// <summary>
        /// Reads the bytes of the resource as a TextAsset, parses them as a segmented image and
        /// extracts the scenario. Any exception is logged and turns into false.
        /// </summary>
        private static bool LoadScenarioFromResources(string resourcePath, out ScenarioSettings settings, out ScenarioSaveData data)
        {
            settings = null;
            data = null;
            try
            {
                byte[] bytes = g.LoadResource<TextAsset>(resourcePath).bytes;

                SegmentedFile.Image image = SegmentedFile.FromBytes(bytes);
                return ExtractScenarioFromImage(image, resourcePath, out settings, out data);

            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("BuiltIn Save file '{0}' is corrupted: {1}", resourcePath, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// The header is read and the segment data patched while the stream is still open inside
        /// the using block. Any file that IsScenarioFile rejects is treated as a game save, with no
        /// check on its extension. On success the same save-data object goes into both maps, which
        /// is what later location lookups depend on. A file that fails to load stays on disk and is
        /// not cached.
        /// </summary>
        private void AddScenarioOrGameFromDisk(string filePath)
        {
            try
            {
                SegmentedFile.Image image;
                using (FileStream stream = File.OpenRead(filePath))
                {
                    image = SegmentedFile.ReadHeader(stream);
                    SegmentedFile.PatchSegmentData(stream, image);
                }

                if (ScenarioSaveData.IsScenarioFile(image))
                {
                    ScenarioSettings scenarioSettings;
                    ScenarioSaveData saveData;
                    if (ExtractScenarioFromImage(image, filePath, out scenarioSettings, out saveData))
                    {
                        // This exact name and Guid pair causes the file to be deleted instead of
                        // loaded.
                        if (scenarioSettings.Name == "YLAND 17" && scenarioSettings.Guid == Yland17Guid)
                        {
                            File.Delete(filePath);
                            return;
                        }
                        lock (_cachedSaveData)
                        {
                            _cachedSaveData[scenarioSettings] = saveData;
                        }
                        lock (_diskSaves)
                        {
                            _diskSaves[new SaveDataLocation(filePath)] = saveData;
                        }
                    }
                }
                else
                {
                    YlandSettings ylandSettings;
                    YlandSaveData saveData;
                    if (ExtractGameFromImage(image, filePath, out ylandSettings, out saveData))
                    {
                        lock (_cachedSaveData)
                        {
                            _cachedSaveData[ylandSettings] = saveData;
                        }
                        lock (_diskSaves)
                        {
                            _diskSaves[new SaveDataLocation(filePath)] = saveData;
                        }
                    }
                }
            }
            catch (SegmentedFile.RestoreFailedException ex)
            {
                // Only the CORRUPTED cause is logged. A restore failure with any other cause is
                // ignored without a message.
                if (ex.Cause == SegmentedFile.RestoreFailCause.CORRUPTED)
                {
                    Debug.LogErrorFormat("Save file '{0}' is corrupted", filePath);
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Save file '{0}' is corrupted: {1}", filePath, ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing after the first successful run unless forceInit is true. A forced run
        /// replaces both maps, so entries added at runtime through RegisterNew*Data are dropped.
        /// EnsureDirExists must come first, because Directory.GetFiles throws on a missing folder.
        /// Built-ins load before the scenario and plays files, and a disk entry with an equal
        /// settings key overwrites the earlier value. SavesInited is set last, so if loading
        /// throws, the next call tries again.
        /// </summary>
        public void InitSaves(bool forceInit = false)
        {
            if (SavesInited && !forceInit)
            {
                return;
            }
            EnsureDirExists();

            _cachedSaveData = new Dictionary<object, object>();
            _diskSaves = new Dictionary<SaveDataLocation, object>();

            LoadBuiltInScenarios(ScenarioDirectory);
            LoadInDirectory(ScenarioDirectory);
            LoadInDirectory(PlaysDirectory);
            SavesInited = true;
        }

        /// <summary>
        /// Lists only the top level of the folder and passes every file to the loader, whatever its
        /// extension.
        /// </summary>
        private void LoadInDirectory(string directory)
        {
            string[] filePaths = Directory.GetFiles(GetSaveFolderPath(directory));
            for (int i = 0; i < filePaths.Length; ++i)
            {
                AddScenarioOrGameFromDisk(filePaths[i]);
            }
        }

        /// <summary>
        /// Deletes .yland files only in the root folder, not in the Scenarios subfolder. The work
        /// is wrapped in Catch.All.
        /// </summary>
        private void RemoveAllScenariosFromDocuments()
        {
            Catch.All(() =>
            {
                string dir = GetSaveFolderPath(string.Empty);
                string[] files = Directory.GetFiles(dir, "*" + ScenarioSufix);
                for (int i = 0; i < files.Length; ++i)
                {
                    File.Delete(files[i]);
                }
            });
        }

        /// <summary>
        /// Saves new or modified scenario to the disk using information from <see cref="ScenarioSaveData.LoadScenarioSettings()"/> and then
        /// saves the data from <see cref="ScenarioSaveData"/>. The name is used to determine file name.
        /// </summary>
        /// <param name="data">Data to save to the disk.</param>
        /// <returns>Returns <c>true</c> if the data was scussesfully written to disk. Otherwise returns false.</returns>
        public bool Save(ScenarioSaveData data)
        {
            // Scenarios with no world (NONE) are never written, and Save returns false for
            // them.
            ScenarioSettings settings = data.LoadScenarioSettings();

            // The settings are loaded before this check, and their Name only decides the file name
            // when the scenario has no file yet.
            if (data.LoadScenarioWorld().YlandDataType == ScenarioWorld.DataType.NONE)
            {
                return false;
            }
            return SaveToDiskUntyped(settings, data, data.ToBytes(), ScenarioDirectory, settings.Name, ScenarioSufix);
        }

        /// <summary>
        /// Saves new or modified Ylands to the disk using information from <see cref="YlandSaveData.LoadSettings()"/> and then
        /// saves the data from <see cref="YlandSaveData"/>. The name is used to determine file name.
        /// </summary>
        /// <param name="data">Data to save to the disk.</param>
        /// <returns>Returns <c>true</c> if the data was scussesfully written to disk. Otherwise returns false.</returns>
        public bool Save(YlandSaveData data)
        {
            // Refuses to save, returning false, for debug sessions and whenever the NoSaving
            // config flag is set.
            if (data.LoadSettings().mDebugSession)
            {
                return false;
            }

            if (GameConfig.GetBool("NoSaving"))
            {
                return false;
            }

            return SaveToDiskUntyped(data.LoadSettings(), data, data.ToBytes(), PlaysDirectory, data.LoadSettings().mName, PlaysSufix);
        }

        /// <summary>
        /// Looks up the existing file through settings, then save data, then _diskSaves. A settings
        /// object that is not cached, or is cached but was never written, counts as new and gets a
        /// fresh unique path. Existing files are overwritten in place, so their names never follow
        /// a rename. The save data should be registered in the cache under its settings first;
        /// otherwise the location lookup fails and every save writes another file.
        /// </summary>
        private bool SaveToDiskUntyped(object settings, object data, byte[] fileBytes, string baseDirectory, string baseName, string extension)
        {
            SaveDataLocation location = GetLocationOnDiskUntyped(settings);
            var isNew = location == null;
            if (isNew)
            {
                string path = MakeUniqueSavePath(YSaveManager.GetSaveFolderPath(baseDirectory), baseName, extension);
                location = new SaveDataLocation(path);
            }
            try
            {
                File.WriteAllBytes(location.SavePath, fileBytes);
                // A new location is recorded only after the write succeeds, so a failed write
                // leaves no entry pointing at a missing file.
                if (isNew)
                {
                    lock (_diskSaves)
                    {
                        _diskSaves[location] = data;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Ensures that the required save directories exist and correct folder structure is created. Its intentionaly not thread safe.
        /// </summary>
        private void EnsureDirExists()
        {
            // Migration runs before folders are created, because CopySavesFromOldDirectories moves
            // files only when the target folder does not exist yet. Each call also creates that
            // target folder.
            CopySavesFromOldDirectories(PlaysDirectory, HistoryPlaysDirectories, PlaysSufix);
            CopySavesFromOldDirectories(ScenarioDirectory, HistoryScenariosDirectories, ScenarioSufix);

            if (!Directory.Exists(GetSaveFolderPath("Yprints")))
            {
                Directory.CreateDirectory(GetSaveFolderPath("Yprints"));
            }
        }

        /// <summary>
        /// Runs once per target folder: if the folder exists, nothing is moved. It creates the
        /// folder, then moves every file with the given extension from each old folder that exists.
        /// A failed move is logged and skipped. Named old folders are then deleted with the
        /// non-recursive Directory.Delete, which throws if anything is left in them, and that error
        /// is caught and logged. Changing the SaveFolder config to a new folder name triggers this
        /// migration again.
        /// </summary>
        private void CopySavesFromOldDirectories(string currentDirectory, string[] historyDirectories, string saveSuffix)
        {
            if (Directory.Exists(GetSaveFolderPath(currentDirectory)))
            {
                return;
            }
            Directory.CreateDirectory(GetSaveFolderPath(currentDirectory));

            string newLocation = GetSaveFolderPath(currentDirectory);
            foreach (string directory in historyDirectories)
            {
                string oldSaveDirectory = GetSaveFolderPath(directory);
                if (!Directory.Exists(oldSaveDirectory))
                {
                    continue;
                }
                string[] pathsToSaves = Directory.GetFiles(oldSaveDirectory, "*" + saveSuffix);

                foreach (string pathToSave in pathsToSaves)
                {
                    string saveName = Path.GetFileName(pathToSave);
                    try
                    {
                        File.Move(oldSaveDirectory + Path.DirectorySeparatorChar + saveName,
                            newLocation + Path.DirectorySeparatorChar + saveName);
                    }
                    catch (Exception)
                    {
                        Debug.LogError("It was not possible to move save file '" + saveName + "' to a new save directory.");
                    }
                }

                if (directory != string.Empty)
                {
                    try
                    {
                        Directory.Delete(oldSaveDirectory);
                    }
                    catch (Exception)
                    {
                        Debug.LogError("It was not possible to delete old save directory '" + oldSaveDirectory);
                    }
                }
            }
        }

        public static string RootSaveFolder
        {
            get
            {
                // The Ylands folder inside the user's Documents folder.
                return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "Ylands";
            }
        }

        /// <summary>
        /// An empty name returns the root with no trailing separator. For example, "Scenarios"
        /// becomes &lt;Documents&gt;/Ylands/Scenarios.
        /// </summary>
        public static string GetSaveFolderPath(string saveDirectory)
        {
            return RootSaveFolder + (saveDirectory.Length > 0 ? Path.DirectorySeparatorChar + saveDirectory : string.Empty);
        }

        /// <summary>
        /// Upper-cases the name, strips every "(n)" group, and replaces invalid file-name
        /// characters and spaces with '_'. It then tries name, name(1), name(2) and so on until the
        /// file is free. For example, "My Game (2)" becomes "MY GAME ", then "MY_GAME_", and if
        /// MY_GAME_.ylandsgame already exists it yields MY_GAME_(1).ylandsgame. Because the
        /// counters are stripped, they never stack, and a save named "X(1)" starts again from "X".
        /// </summary>
        public static string MakeUniqueSavePath(string absoluteDirectoryPath, string name, string extension)
        {
            name = name.ToUpper();

            // find all (\d) occurrences in name
            string pattern = @"\([0-9]+\)";
            name = Regex.Replace(name, pattern, string.Empty);

            // remove all illegal characters from a game name
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidFileNameChars)
            {
                name = name.Replace(invalidChar, '_');
            }
            name = name.Replace(' ', '_');

            int counter = 1;
            string savePath = absoluteDirectoryPath + Path.DirectorySeparatorChar + name + extension;
            while (File.Exists(savePath))
            {
                savePath = absoluteDirectoryPath + Path.DirectorySeparatorChar + name + "(" + counter + ")" + extension;
                counter++;
            }
            return savePath;
        }

        /// <summary>
        /// The source must be cached, because GetSaveData returning null makes Clone throw. The
        /// clone gets a new Guid and the source's in-memory textures, and its settings are
        /// serialized back into its bytes before saving. Save writes a new file, since the clone is
        /// not cached yet, and derives the name from the same name, for example NAME(1). The clone
        /// is cached even when Save refuses to write it.
        /// </summary>
        public YlandSettings CloneSave(YlandSettings ylandSettings)
        {
            YlandSaveData save = GetSaveData(ylandSettings);

            YlandSaveData clonedSave = save.Clone();
            YlandSettings settings = clonedSave.LoadSettings();

            settings.mGuid = Guid.NewGuid();
            settings.mTexture2D = ylandSettings.mTexture2D;
            settings.mScreenshot = ylandSettings.mScreenshot;
            clonedSave.SerializeSettings();

            Save(clonedSave);

            lock (_cachedSaveData)
            {
                _cachedSaveData[settings] = clonedSave;
            }

            return settings;
        }

        /// <summary>
        /// Uses the Guid fallback of GetScenarioSaveData to find the source. A scenario whose world
        /// is NONE is cloned into the cache but never written to disk.
        /// </summary>
        public ScenarioSettings CloneSave(ScenarioSettings scenarioSettings)
        {
            ScenarioSaveData save = GetScenarioSaveData(scenarioSettings);

            ScenarioSaveData clonedSave = save.Clone();
            ScenarioSettings settings = clonedSave.LoadScenarioSettings();

            settings.Guid = Guid.NewGuid();
            settings.mIcon = scenarioSettings.mIcon;
            clonedSave.SerializeScenarioSettings(settings);

            Save(clonedSave);

            lock (_cachedSaveData)
            {
                _cachedSaveData[settings] = clonedSave;
            }

            return settings;
        }

        /// <summary>
        /// Removes the disk entry and deletes the old file before saving, so Save finds no location
        /// and writes a new file named after newName. Without that step, Save would overwrite the
        /// old path and keep the old file name. The cache key is the same settings object, changed
        /// in place. If Save then returns false, the old file is already gone and the save exists
        /// only in memory.
        /// </summary>
        public void ModifySaveName(ScenarioSettings settings, string newName)
        {
            ScenarioSaveData save = GetSaveDataUntyped(settings) as ScenarioSaveData;
            if (save != null)
            {
                RemoveCachedDiskData(save, true);
                settings.Name = newName;
                save.SerializeScenarioSettings(settings);
                Save(save);
            }
        }

        /// <summary>
        /// Renames a game the same way as ModifySaveName. isFavorite defaults to false, so a call
        /// that leaves it out clears the favourite flag.
        /// </summary>
        public void ModifySave(YlandSettings ylandSettings, string newName, bool isFavorite = false)
        {
            YlandSaveData save = GetSaveDataUntyped(ylandSettings) as YlandSaveData;
            if (save != null)
            {
                RemoveCachedDiskData(save, true);
                ylandSettings.mName = newName;
                ylandSettings.mIsFavorite = isFavorite;
                save.SerializeSettings();
                Save(save);
            }
        }

        /// <summary>
        /// Removes the game from the cache and deletes its file. The analytics report is sent
        /// whether or not the settings were cached.
        /// </summary>
        public void DeleteSave(YlandSettings ylandSettings)
        {
            RemoveCachedData(ylandSettings, true);
            global::Analytics.ReportYlandDeleted(ylandSettings);
        }

        public void DeleteSave(ScenarioSettings scenarioSettings)
        {
            RemoveCachedData(scenarioSettings, true);
        }

        /// <summary>
        /// Keys the cache entry with the object returned by LoadSettings, and a repeated call
        /// replaces the earlier value. Nothing is written here; the first Save creates the file.
        /// </summary>
        public void RegisterNewSaveData(YlandSaveData data)
        {
            lock (_cachedSaveData)
            {
                _cachedSaveData[data.LoadSettings()] = data;
            }
        }

        public void RegisterNewScenarioData(ScenarioSaveData data)
        {
            lock (_cachedSaveData)
            {
                _cachedSaveData[data.LoadScenarioSettings()] = data;
            }
        }

        /// <summary>
        /// Slot 0 holds the newest play save, and it is null until the array has been filled.
        /// </summary>
        public YlandSettings GetMostRecentLiveSave()
        {
            return m_recentPlaySaves[0];
        }

        /// <summary>
        /// Gets the save assosiated with the <see cref="CvarLastPlayedGame"/> value. If there is no such save, returns the first recently played save
        /// the current player is present in, if there is any.
        /// </summary>
        public RecentPlayData GetLastPlayedGameData()
        {
            // First looks up the type and Guid stored by CvarLastPlayedGame. EditScenario matches
            // scenario keys by Guid, and every other type matches game keys by mGuid. If that
            // finds nothing, it walks the g.Saves recent plays up to the first null slot and takes
            // the first save whose minimal world info lists an avatar with the current
            // Credentials.Id. When both steps fail, Data stays null and IsValid is false.
            Guid guid;
            RecentPlayData data;
            data = new RecentPlayData();
            Func<KeyValuePair<object, object>, bool> predicate = null;
            if (CvarLastPlayedGame.Get(out data.Type, out guid))
            {
                if (data.Type == RecentPlayType.EditScenario)
                {
                    predicate = kv =>
                    {
                        ScenarioSettings s = kv.Key as ScenarioSettings;
                        return s != null && s.Guid == guid;
                    };
                }
                else
                {
                    predicate = kv =>
                    {
                        YlandSettings s = kv.Key as YlandSettings;
                        return s != null && s.mGuid == guid;
                    };
                }
                lock (_cachedSaveData)
                {
                    // When no key matches, FirstOrDefault returns a default pair, so Value is null
                    // and the fallback below runs.
                    data.Data = _cachedSaveData.FirstOrDefault(predicate).Value;
                }
            }
            if (data.Data == null)
            {
                for (int i = 0; i < g.Saves.m_recentPlaySaves.Length; ++i)
                {
                    YlandSettings yland = g.Saves.m_recentPlaySaves[i];
                    if (yland == null)
                    {
                        break;
                    }
                    YlandSaveData save = g.Saves.GetSaveData(yland);
                    string myId = Credentials.Id;
                    if (ArrayUtility.Find(save.LoadMinimalWorldInfo().PresentAvatars, x => x.SelrovelId == myId, null) != null)
                    {
                        data.Type = RecentPlayType.Play;
                        data.Data = save;
                        break;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Sorts a copy, leaving the caller's list unchanged, from newest to oldest by negating the
        /// modified ticks. It then fills the array and sets the remaining slots to null. For
        /// example, three saves and five slots give slots 0 to 2 newest first and slots 3 and 4
        /// null.
        /// </summary>
        private void SelectRecentSaves(List<YlandSettings> allPlaySaves, YlandSettings[] recentPlays)
        {
            allPlaySaves = new List<YlandSettings>(allPlaySaves);
            allPlaySaves.SortBy(x => -x.mModifiedDateTime.Ticks);

            int i = 0;
            for (; i < allPlaySaves.Count && i < recentPlays.Length; i++)
            {
                recentPlays[i] = allPlaySaves[i];
            }

            for (; i < recentPlays.Length; i++)
            {
                recentPlays[i] = null;
            }
        }

        /// <summary>
        /// Uses a separate write index j so built-in scenarios are skipped without leaving gaps.
        /// For example, a sorted list [built-in B, X, Y] gives [X, Y, null, null, null].
        /// </summary>
        private static void SelectRecentSaves(List<ScenarioSettings> allEditSaves, ScenarioSettings[] recentEdits)
        {
            allEditSaves = new List<ScenarioSettings>(allEditSaves);
            allEditSaves.SortBy(x => -x.mModifiedDateTime.Ticks);

            int i = 0, j = 0;
            for (; i < allEditSaves.Count && j < recentEdits.Length; i++)
            {
                if (allEditSaves[i].Builtin)
                {
                    continue;
                }

                recentEdits[j++] = allEditSaves[i];
            }

            for (; j < recentEdits.Length; j++)
            {
                recentEdits[j] = null;
            }
        }

        /// <summary>
        /// Creates a new scenario from the specified Ylands. The original Ylands remains unchanged.
        /// <see cref="ScenarioSettings"/> with new unused <see cref="ScenarioSettings.Guid"/> is generated, the content of the specified
        /// Ylands is saved into <see cref="ScenarioWorld.ExactYland"/>. The scenario is registered using
        /// <see cref="RegisterNewScenarioData(ScenarioSaveData)"/> and saved to the disk.
        /// </summary>
        /// <param name="settings">Ylands that acts as a base for new scenario.</param>
        public void CreateScenarioFromSave(YlandSettings settings)
        {
            // Builds new settings from scratch with a new Guid and a single default role.
            // MaxPlayerCount is set to -1 and the loadout is empty.
            var scenario = new ScenarioSettings();
            scenario.Guid = Guid.NewGuid();
            scenario.Name = settings.mName;
            scenario.Description = string.Empty;
            scenario.PlayerRoles = new PlayerRole[1];
            PlayerRole defaultPlayerRole = new PlayerRole();
            scenario.PlayerRoles[0] = defaultPlayerRole;
            defaultPlayerRole.Name = "Adventurer";
            defaultPlayerRole.Description = "Default role";
            defaultPlayerRole.MaxPlayerCount = -1;
            defaultPlayerRole.PlayerLoadout = PlayerLoadoutPreset.Empty;
            scenario.AuthorBiAccount = Credentials.Id;
            scenario.AuthorNickName = Credentials.UserName;
            scenario.Builtin = false;
            scenario.Rights = ScenarioSettings.ScenarioRights.EDITED_BY_EVERYONE;

            var saveData = new ScenarioSaveData();
            ScenarioWorld world = new ScenarioWorld();

            // The source game must be cached, because a null result here makes LoadWorld throw.
            YlandSaveData yland = GetSaveData(settings);
            world.YlandDataType = ScenarioWorld.DataType.EXACT_YLAND;
            var data = yland.LoadWorld(ObjectSerializationFlags.SaveLoad, false);

            ObjectWriteContext context = new ObjectWriteContext(ObjectSerializationFlags.SaveLoad);
            var ylandSettings = data.Settings;
            // The world copy is hidden from the network and stripped of players before being
            // serialized into ExactYland, and the source save is left unchanged.
            ylandSettings.mNetworkVisibility = NetworkGameVisibility.NONE;
            WorldData.ClearAllPlayers(data);
            world.ExactYland.SerializeWorldAndSettings(data, context, false);
            world.ExactYland.SetWaterDepthMapData(yland.WaterDepthMapBytes, yland.mWaterDepthMapWorldPos, yland.mWaterDepthMapWorldSize);
            world.ExactYland.MapPngBytes = yland.MapPngBytes;

            saveData.SerializeScenarioSettings(scenario);
            saveData.StoreScenarioWorld(world);

            // The icon is set after registering but before Save. The cache holds this same object,
            // so both the cache and the written file include the icon.
            RegisterNewScenarioData(saveData);

            saveData.IconPngBytes = yland.MapPngBytes;
            Save(saveData);
        }

        /// <summary>
        /// Resources.Load returns null for a missing texture, which makes EncodeToPNG throw. The
        /// texture must also be readable for EncodeToPNG to work.
        /// </summary>
        private void FinalizeCreativeScenario(ScenarioSaveData data)
        {
            Texture2D iconTexture = Resources.Load<Texture2D>("Temp/creative");
            data.IconPngBytes = iconTexture.EncodeToPNG().MakeSegment();
        }

        private void FinalizeExploreScenario(ScenarioSaveData data)
        {
            Texture2D iconTexture = Resources.Load<Texture2D>("Temp/explore");
            data.IconPngBytes = iconTexture.EncodeToPNG().MakeSegment();
        }

        /// <summary>
        /// Needs TutorialSave to be cached, meaning a game whose mGuid is TutorialGuid; otherwise
        /// LoadWorld is called on null. It renames the world to LEARN, sets a fixed in-game date
        /// and time, embeds the world as an exact yland, and sets the tutorial icon.
        /// </summary>
        private void FinalizeTutorialScenario(ScenarioSaveData data)
        {
            ScenarioWorld world = new ScenarioWorld();
            world.YlandDataType = ScenarioWorld.DataType.EXACT_YLAND;
            YlandSaveData yland = GetSaveData(TutorialSave);
            var worldData = yland.LoadWorld(ObjectSerializationFlags.SaveLoad, false);

            var ylandSettings = worldData.Settings;
            ylandSettings.mName = "LEARN";
            ylandSettings.mYlandDateTime = new DateTime(2015, 6, 28, 8, 0, 0);

            Debug.Log("Tutorial date " + ylandSettings.mYlandDateTime);

            world.ExactYland.SerializeWorldAndSettings(worldData, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
            world.ExactYland.SetWaterDepthMapData(yland.WaterDepthMapBytes, yland.mWaterDepthMapWorldPos, yland.mWaterDepthMapWorldSize);
            world.ExactYland.MapPngBytes = yland.MapPngBytes;


            data.StoreScenarioWorld(world);


            Texture2D iconTexture = Resources.Load<Texture2D>("Temp/tutorial");
            data.IconPngBytes = iconTexture.EncodeToPNG().MakeSegment();
        }

        /// <summary>
        /// Maps each file location to the same save-data instance that the cache holds. Reverse
        /// lookups are linear scans that compare by reference. InitSaves replaces this map.
        /// </summary>
        private Dictionary<SaveDataLocation, object> _diskSaves = new Dictionary<SaveDataLocation, object>();
        /// <summary>
        /// Set only at the end of a successful InitSaves.
        /// </summary>
        private bool SavesInited = false;

        public SaveDataLocation GetLocationOnDisk(YlandSettings settings)
        {
            return GetLocationOnDiskUntyped(settings);
        }

        public SaveDataLocation GetDataLocationOnDisk(ScenarioSettings settings)
        {
            return GetLocationOnDiskUntyped(settings);
        }

        /// <summary>
        /// Returns null when the settings are not cached, or when they are cached but have never
        /// been written or loaded from a file.
        /// </summary>
        private SaveDataLocation GetLocationOnDiskUntyped(object settings)
        {
            object data = GetSaveDataUntyped(settings);
            if (data == null)
            {
                return null;
            }
            lock (_diskSaves)
            {
                var entry = _diskSaves.FirstOrDefault(x => x.Value == data);
                return entry.Key;
            }
        }

        /// <summary>
        /// Copies the game's file into the Backup subfolder of the root. Does nothing when the game
        /// has no file.
        /// </summary>
        public void BackupGameSave(YlandSettings settings)
        {
            var location = GetLocationOnDiskUntyped(settings);
            if (location != null)
            {
                FileBackupUtility.BackupFile(location.SavePath, GetSaveFolderPath(CorruptedSavesBackupDirectory));
            }
        }

        public void BackupScenarioSave(ScenarioSettings scenario)
        {
            var location = GetLocationOnDiskUntyped(scenario);
            if (location != null)
            {
                FileBackupUtility.BackupFile(location.SavePath, GetSaveFolderPath(CorruptedSavesBackupDirectory));
            }
        }

        /// <summary>
        /// Fixed-Guid settings with one role. The name and description strings are stored exactly
        /// as written here.
        /// </summary>
        private ScenarioSettings CreateTutorialScenarioSettings()
        {
            ScenarioSettings scenario = new ScenarioSettings();
            scenario.Guid = TutorialGuid;
            scenario.Name = "Learn";
            scenario.Description = "[DBTXT]scenarios.builtin.desc.learn[]";
            scenario.PlayerRoles = new PlayerRole[1];
            var role = new PlayerRole();
            scenario.PlayerRoles[0] = role;
            role.Name = "[DBTXT]actor.builtinScenariosRoles.newcomer[]";
            role.Description = "[DBTXT]actor.builtinScenariosRoles.newcomer.desc[]";
            role.MaxPlayerCount = -1;
            role.PlayerLoadout = PlayerLoadoutPreset.Empty;
            return scenario;
        }

        /// <summary>
        /// Two roles. The second role's inventory and preset are built from legacy item ids, each
        /// passed through MakeVariantFromOldId.
        /// </summary>
        private ScenarioSettings CreateExploreScenarioSettings()
        {
            ScenarioSettings scenario = new ScenarioSettings();
            scenario.Guid = ExploreGuid;
            scenario.Name = "EXPLORE";
            scenario.Description = "[DBTXT]scenarios.builtin.desc.survive[]";
            scenario.PlayerRoles = new PlayerRole[2];
            var role = new PlayerRole();
            scenario.PlayerRoles[0] = role;
            role.Name = "[DBTXT]actor.builtinScenariosRoles.castaway[]";
            role.Description = "[DBTXT]actor.builtinScenariosRoles.castaway.desc[]";
            role.MaxPlayerCount = -1;
            role.PlayerLoadout = PlayerLoadoutPreset.Empty;

            role = new PlayerRole();
            scenario.PlayerRoles[1] = role;
            role.Name = "[DBTXT]actor.builtinScenariosRoles.arcticExplorer[]";
            role.Description = "[DBTXT]actor.builtinScenariosRoles.arcticExplorer.desc[]";
            role.MaxPlayerCount = -1;
            PlayerLoadoutInventoryEntry[] inventory = new[]
            {
                MakeEntry(52, 0),
                MakeEntry(86, 1),
                MakeEntry(63, 2)
            };

            EntityVariantId[] preset = new[]
            {
                MakeVariantFromOldId(313),
                MakeVariantFromOldId(314),
                MakeVariantFromOldId(315),
            };

            role.PlayerLoadout = new PlayerLoadoutPreset(preset, 0, inventory);
            return scenario;
        }

        /// <summary>
        /// Maps the legacy id to a current AssetID through LegacyAssetIdMap and pairs it with a
        /// default variant descriptor.
        /// </summary>
        private static EntityVariantId MakeVariantFromOldId(int oldId)
        {
            AssetID newId = LegacyAssetIdMap.UpgradePre26LegacyItemId(new AssetID(oldId));
            return new EntityVariantId(newId, default(EntityVariantDescriptor));
        }

        /// <summary>
        /// Pairs the upgraded variant with the given index; the callers pass 0, 1 and 2 in order.
        /// </summary>
        private static PlayerLoadoutInventoryEntry MakeEntry(int oldId, int index)
        {
            return new PlayerLoadoutInventoryEntry(MakeVariantFromOldId(oldId), index);
        }

        private ScenarioSettings CreateCreativeScenarioSettings()
        {
            ScenarioSettings scenario = new ScenarioSettings();
            scenario.Guid = CreativeGuid;
            scenario.Name = "Create";
            scenario.Description = "[DBTXT]scenarios.builtin.desc.create[]";
            scenario.PlayerRoles = new PlayerRole[1];
            PlayerRole role = new PlayerRole();
            scenario.PlayerRoles[0] = role;
            role.Name = "[DBTXT]actor.builtinScenariosRoles.creator[]";
            role.Description = "[DBTXT]actor.builtinScenariosRoles.creator.desc[]";
            role.MaxPlayerCount = -1;

            // The inventory uses legacy ids, while the preset below uses current AssetIDs directly
            // with explicit descriptors, so only the inventory is upgraded.
            PlayerLoadoutInventoryEntry[] inventory = new PlayerLoadoutInventoryEntry[3]
            {
                MakeEntry(11, 0),
                MakeEntry(212, 1),
                MakeEntry(224, 2),
            };

            EntityVariantId[] preset = new[]
            {
                new EntityVariantId(new AssetID(2577), new EntityVariantDescriptor(0, ETextureColors._BEGIN)),
                new EntityVariantId(new AssetID(2596), new EntityVariantDescriptor(0, ETextureColors._BEGIN)),
                new EntityVariantId(new AssetID(2578), new EntityVariantDescriptor(0, ETextureColors._BEGIN)),
                new EntityVariantId(new AssetID(2561), new EntityVariantDescriptor(0, ETextureColors._BEGIN)),
                new EntityVariantId(new AssetID(2541), new EntityVariantDescriptor(0, ETextureColors._BEGIN)),
                new EntityVariantId(new AssetID(2524), new EntityVariantDescriptor(0, ETextureColors.GreenLight)),
            };
            role.PlayerLoadout = new PlayerLoadoutPreset(preset, 0, inventory);
            return scenario;
        }

        public YlandSettings TutorialSave
        {
            get
            {
                lock (_cachedSaveData)
                {
                    // Returns the first cached game whose mGuid equals TutorialGuid, or null when
                    // there is none.
                    return _cachedSaveData.Keys.OfType<YlandSettings>().FirstOrDefault(x => x.mGuid == TutorialGuid);
                }
            }
        }

        internal ScenarioSettings GetCreativeScenario()
        {
            // Searches only the built-in map. It throws NullReferenceException before the first
            // InitSaves, because that map is still null. The two lookups below behave the same
            // way.
            return _builtInScenarioCache.Keys.FirstOrDefault(x => x.Guid == CreativeGuid);
        }

        internal ScenarioSettings GetExploreScenario()
        {
            return _builtInScenarioCache.Keys.FirstOrDefault(x => x.Guid == ExploreGuid);
        }

        internal ScenarioSettings GetTutorialScenario()
        {
            return _builtInScenarioCache.Keys.FirstOrDefault(x => x.Guid == TutorialGuid);
        }

        /// <summary>
        /// Creates settings with a new Guid, the default editor role, the current credentials and
        /// the creative icon, which is encoded to PNG for the save data. The data is passed to Save
        /// without being registered in the cache, and Save's result is not checked.
        /// </summary>
        internal ScenarioSettings CreateEmptyScenario()
        {
            ScenarioSettings scenario = new ScenarioSettings();
            scenario.Guid = Guid.NewGuid();
            scenario.Name = LanguageManager.Instance.GetTextValue("general.defaultScenarioName");
            scenario.Description = string.Empty;
            scenario.PlayerRoles = new[]
            {
                ylands.scripts.EditScenarioScripts.GetDefaultPlayerRole()
            };
            scenario.AuthorBiAccount = Credentials.Id;
            scenario.AuthorNickName = Credentials.UserName;
            scenario.Builtin = false;
            scenario.Rights = ScenarioSettings.ScenarioRights.EDITED_BY_EVERYONE;


            scenario.mIcon = AssetManager.Instance.Load<Texture2D>("Temp/creative");

            ScenarioSaveData data = new ScenarioSaveData();

            data.SerializeScenarioSettings(scenario);
            data.IconPngBytes = scenario.mIcon.EncodeToPNG().MakeSegment();

            Save(data);
            return scenario;
        }
    }
}
