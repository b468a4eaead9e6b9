/*
 * Builds three playlists of music (day, night, any), made of either bundled resource names or
 * audio files found in a music folder under the user's Documents, and loads one clip at a time
 * asynchronously. RefreshTracks must run first: it picks custom or bundled tracks, fills
 * s_TrackPath, then fills s_TrackLists from those paths. SwitchToNextClip moves the per-type index
 * forward and starts a load. Callers then poll IsClipLoaded and read CurrentClip once it is true.
 * All state is static, so starting a new load discards the one in progress.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.IO;
using ylands.persistence;
using System.Linq;
using Base.Assets;
using UnityEngine.Audio;

namespace ylands
{
    public class CMusicTracks : MonoBehaviour
    {
        /// <summary>
        /// The enum values double as indices into s_TrackTypeFolders, s_TrackLists and
        /// s_TrackListsCurrTrackIdx, so the order DAY, NIGHT, ANY must match those arrays.
        /// </summary>
        public enum ETrackType
        {
            DAY,
            NIGHT,
            ANY
        }
        
        private static readonly string[] s_ValidExtensions = { ".ogg", ".mp3", ".wav" };

        private static readonly string s_CustomTracksPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Ylands/Music";
        /// <summary>
        /// ANY maps to the music root itself, so GetPath(ANY, true) gives
        /// "&lt;Documents&gt;/Ylands/Music/" and GetPath(DAY, true) gives
        /// "&lt;Documents&gt;/Ylands/Music/Day/".
        /// </summary>
        private static string[] s_TrackTypeFolders = { "/Day/", "/Night/", "/" };

        /// <summary>
        /// MakeTrackLists replaces these lists wholesale; they stay empty until RefreshTracks has
        /// run.
        /// </summary>
        private static List<string>[] s_TrackLists = { new List<string>(), new List<string>(), new List<string>() };
        /// <summary>
        /// Holds the index of the last started track for each type. It starts at 0 and is advanced
        /// by SwitchToNextClip.
        /// </summary>
        private static int[] s_TrackListsCurrTrackIdx = { 0, 0, 0 };

        private static Dictionary<ETrackType, string> s_TrackPath = new Dictionary<ETrackType, string>();

        private static bool s_UsingCustomTracks = false;

        /// <summary>
        /// Set by the IsClipLoaded getter once the current request finishes, and cleared by
        /// LoadClip.
        /// </summary>
        private static bool _loadComplete;
        private static AudioClip _audioClip;
        private static WWW _audioFileWww;
        private static AsyncOperation _audioResourceRequest;
        /// <summary>
        /// Shared by all track types: only the very first SwitchToNextClip call, of any type, is
        /// forced to index 0.
        /// </summary>
        static bool firstSwitched = false;

        public static void RefreshTracks()
        {
            // Custom tracks are used only when the cvar is on and at least one file with a valid
            // extension sits in one of the three custom folders; otherwise bundled names are used.
            s_UsingCustomTracks = CvarAudioCustomTracksEnabled.Value && AnyCustomTrackPresent();
            // Must run before MakeTrackLists, which reads s_TrackPath through the dictionary
            // indexer and would throw on a missing key.
            SetPaths();
            MakeTrackLists();
        }

        #region Are custom folders present
        public static void CreateFolders()
        {
            // Creates the Day, Night and root folders. Directory.CreateDirectory also creates
            // missing parent folders.
            foreach (ETrackType trackType in Enum.GetValues(typeof(ETrackType)))
            {
                CreateFolder(trackType);
            }
        }

        //create info file of custom tracks
        public static void CopyInfo()
        {
            // WriteAllBytes overwrites an existing file but needs the music folder to exist, so
            // CreateFolders has to run first.
            TextAsset trackInfo = AssetManager.Instance.Load<TextAsset>("Music/Custom Music.txt");
            System.IO.File.WriteAllBytes((CustomMusicPath)+"/Custom Music.txt", trackInfo.bytes);
        }

        static void CreateFolder(ETrackType trackType)
        {
            string path = GetPath(trackType, true);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        static void SetPaths()
        {
            // Clearing first lets RefreshTracks run repeatedly, since Dictionary.Add throws on a
            // duplicate key.
            s_TrackPath.Clear();

            foreach (ETrackType trackType in Enum.GetValues(typeof(ETrackType)))
            {
                string path = GetPath(trackType, s_UsingCustomTracks);
                s_TrackPath.Add(trackType, path);
            }
        }

        static string GetPath(ETrackType trackType, bool customTracks)
        {
            if (customTracks == true)
            {
                if (!string.IsNullOrEmpty(s_CustomTracksPath))
                {
                    return s_CustomTracksPath + s_TrackTypeFolders[(int)trackType];
                }

                return CustomMusicPath + (s_TrackTypeFolders[(int)trackType]);
            }

            // Example: GetPath(NIGHT, false) returns "Resources/Night/". GetTracks later
            // recognises this prefix and lists bundled names instead of reading the disk.
            return "Resources" + s_TrackTypeFolders[(int)trackType];
        }

        static bool PathContainsTracks(ETrackType trackType, bool customTracks)
        {
            if (customTracks == true)
            {
                // Custom folders are actually scanned. Bundled DAY and NIGHT are assumed to have
                // tracks and bundled ANY is assumed to have none, without any check.
                return GetTracks(GetPath(trackType, true)).Count > 0;
            }

            return trackType != ETrackType.ANY;
        }
        #endregion

        #region Get track(s) information
        //make list of found tracks, reads custom folder tracks
        public static List<string> GetTracks(string path)
        {
            // Only a path starting with the "Resources/" marker is bundled; a user folder with that
            // word in its name is read from disk.
            if (path.StartsWith("Resources/", StringComparison.Ordinal))
            {
                return GetTracksFromRes(path);
            }
            else
            {
                // GetFiles lists only the top-level files of the folder, so the root (ANY) folder
                // does not pick up files inside Day or Night. It throws if the folder does not
                // exist.
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] info = dir.GetFiles();
                List<string> prepList = new List<string>();

                foreach (FileInfo f in info)
                {
                    string ext = Path.GetExtension(f.FullName);

                    // The check ignores case, so a file named "Song.MP3" is accepted.
                    if (ExtIsValid(ext))
                    {
                        prepList.Add(f.FullName);
                    }
                }
                return prepList;
            }
        }

        //add resource track names in special order (3 day tracks, 1 night track)
        public static List<string> GetTracksFromRes(string path)
        {
            // Example: "Resources/Day/" becomes "Music/Day/", and the list gets an optional
            // scenario theme, then the three "Resources/Music/Day/Ysland D…" names. Any other path
            // yields only the night name. The "Resources/" prefix is kept so LoadClip can tell
            // these bundled entries apart from files on disk.
            List<string> trackList = new List<string>();

            path = "Music/"+path.Replace("Resources/", string.Empty);

            if (path == "Music/Day/")
            {
                // Reads the current scenario from g.GameState, so a game state with a scenario
                // must exist when bundled day tracks are listed.
                if (g.GameState.Scenario.Guid == YSaveManager.PiratesGuid)
                {
                    trackList.Add("Resources/Music/Misc/Pirates Theme 2");
                }
                if(g.GameState.Scenario.Guid == YSaveManager.FunfairGuid)
                {
                    trackList.Add("Resources/Music/Misc/Funfair music");
                }
                if (g.GameState.Scenario.Guid == YSaveManager.SantaFactoryGuid)
                {
                    trackList.Add("Resources/Music/Misc/Old classical musical");
                }

                trackList.Add("Resources/" + path + "Ysland D1m5");
                    trackList.Add("Resources/" + path + "Ysland D2m5");
                    trackList.Add("Resources/" + path + "Ysland D3m5");
            }
            else
            {
                trackList.Add("Resources/" + path + "Ysland N1m5");
            }

            return trackList;
        }
        #endregion
      
        #region Tracklists
        static void MakeTrackLists()
        {
            foreach (ETrackType trackType in Enum.GetValues(typeof(ETrackType)))
            {
                int index = (int)trackType;

                // For these three scenarios the lists are not shuffled. The scenario theme that
                // GetTracksFromRes puts first therefore stays at index 0, which is the index the
                // first switch plays.
                if (g.GameState.Scenario.Guid == YSaveManager.PiratesGuid||g.GameState.Scenario.Guid == YSaveManager.SantaFactoryGuid 
                    || g.GameState.Scenario.Guid == YSaveManager.FunfairGuid)
                {
                    s_TrackLists[index] = GetFullTrackNames(trackType, false);
                }
                else {
                    s_TrackLists[index] = GetFullTrackNames(trackType, true);
                }
            }
        }
      
        static List<string> GetFullTrackNames(ETrackType trackType, bool shuffle)
        {
            // Bundled music has no ANY list. Returning an empty one keeps AnyTrackModeActive
            // false.
            if (trackType == ETrackType.ANY && !s_UsingCustomTracks)
            {
                return new List<string>();
            }

            List<string> tracks = GetTracks(s_TrackPath[trackType]);

            if (shuffle == true)
            {
                return ShuffleList(tracks);
            }

            return tracks;
        }

        /// <summary>
        /// Repeatedly moves a random remaining element to the new list, so every order can occur.
        /// The input list is emptied in the process. Range(int, int) excludes its upper bound, so
        /// rnd is always a valid index.
        /// </summary>
        static List<string> ShuffleList(List<string> list)
        {
            List<string> newList = new List<string>();

            while (list.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, list.Count);
                newList.Add(list[rnd]);
                list.RemoveAt(rnd);
            }

            return newList;
        }
        #endregion

        #region Extension and Track count checks
        static bool ExtIsValid(string ext)
        {
            // Path.GetExtension includes the dot, so ".ogg" in the array matches directly.
            return s_ValidExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase);
        }

        public static bool AnyCustomTrackPresent()
        {
            return CustomTrackPresentCount() > 0;
        }

        /// <summary>
        /// Sums the valid top-level files of the three custom folders. Each folder must exist, or
        /// GetTracks throws.
        /// </summary>
        public static int CustomTrackPresentCount()
        {
            int count = 0;

            foreach (ETrackType trackType in Enum.GetValues(typeof(ETrackType)))
            {
                count += GetTracks(GetPath(trackType, true)).Count;
            }

            return count;
        }
        #endregion

        #region Clip loading

        private static void LoadClip(ETrackType trackType, int trackIdx)
        {
            // Only the upper bound is checked; SwitchToNextClip never passes a negative index.
            // With an empty list, index 0 fails here, and the previous clip state is left as it
            // was.
            if (trackIdx >= s_TrackLists[(int)trackType].Count)
            {
                Debug.LogError("Accessing invalid track idx " + trackIdx + " track type " + trackType);
                return;
            }

            // Resetting everything makes IsClipLoaded report false until the new request finishes.
            // Disposing the old WWW drops a file load that has not finished.
            _audioClip = null;
            if (_audioFileWww != null)
            {
                _audioFileWww.Dispose();
            }
            _audioFileWww = null;
            _audioResourceRequest = null;
            _loadComplete = false;

            string trackPath = s_TrackLists[(int) trackType][trackIdx];

            if (trackPath.StartsWith("Resources/", StringComparison.Ordinal))
            {
                // Example: "Resources/Music/Day/Ysland D1m5" becomes "Music/Day/Ysland D1m5", the
                // name passed to the asset manager.
                trackPath = trackPath.Replace("Resources/", string.Empty);
                //Don't unload the loaded audio tracks because they are just loaded from resources
                _audioResourceRequest = AssetManager.Instance.LoadUnityAsync<AudioClip>(trackPath);
            }
            else
            {
                _audioFileWww = new WWW("file://" + trackPath);
                Debug.Log("Loading ext. track: file://" + trackPath);
            }
        }

        public static string TrackCountText
        {
            get
            {
                // Example: bundled music outside the special scenarios gives "d3 n1 a0".
                return "d" + s_TrackLists[(int) ETrackType.DAY].Count + " n" + s_TrackLists[(int) ETrackType.NIGHT].Count + " a" +s_TrackLists[(int) ETrackType.ANY].Count;
            }
        }

        /// <summary>
        /// The load is completed by polling this getter. When a resource or bundle request or a WWW
        /// has finished, it caches the clip, releases the request and sets _loadComplete. The flag
        /// then stays true until the next LoadClip.
        /// </summary>
        public static bool IsClipLoaded {
            get {
                if (!_loadComplete) {
                    if (_audioResourceRequest != null && _audioResourceRequest.isDone) {
                        if (_audioResourceRequest is ResourceRequest)
                        {
                            _audioClip = (_audioResourceRequest as ResourceRequest).asset as AudioClip;
                        }
                        else
                        {
                            //this will be triggered when loading from bundle
                            _audioClip = (_audioResourceRequest as AssetBundleRequest).asset as AudioClip;
                        }
                        _audioResourceRequest = null;
                        _loadComplete = true;
                    }
                    if (_audioFileWww != null && _audioFileWww.isDone) {
                        // The clip is taken before Dispose, and the WWW reference is cleared so
                        // LoadClip does not dispose it again.
                        _audioClip = _audioFileWww.audioClip;
                        _audioFileWww.Dispose();
                        _audioFileWww = null;
                        _loadComplete = true;
                    }
                }
                return _loadComplete;
            }
        }

        public static AudioClip CurrentClip {
            get {
                // Throws rather than returning null while a load is pending. After a finished load
                // the value can still be null if the asset was not an AudioClip.
                if (!IsClipLoaded)
                {
                    throw new InvalidOperationException("clip must be loaded, check the IsClipLoadedProperty");
                }
                return _audioClip;
            }
        }

        /// <summary>
        /// Example: with 4 tracks and index 3, the next index is 4, which wraps to 0. A type first
        /// switched after another type has already switched starts at index 1, because the index
        /// was 0 and firstSwitched is already set.
        /// </summary>
        public static void SwitchToNextClip(ETrackType trackType)
        {
            int newTrackIdx = s_TrackListsCurrTrackIdx[(int) trackType];
            newTrackIdx++;
            if (newTrackIdx >= s_TrackLists[(int) trackType].Count)
            {
                newTrackIdx = 0;
            }
            if(!firstSwitched)
            {
                newTrackIdx = 0;
            }
            firstSwitched = true;

            s_TrackListsCurrTrackIdx[(int) trackType] = newTrackIdx;

            LoadClip(trackType, newTrackIdx);
        }

        public static bool AnyTrackModeActive
        {
            get
            {
                // True only when custom tracks are in use and the root folder holds at least one
                // valid file.
                return s_TrackLists[(int)ETrackType.ANY].Count > 0;
            }
        }

        public static bool PlayingExternals
        {
            get
            {
                return s_UsingCustomTracks;
            }
            
        }

        public static String CustomMusicPath
        {
            get
            {
            	// Gives the same folder as s_CustomTracksPath, recomputed on each read.
            	return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Ylands/Music";
            }
        }
        #endregion
    }
}
