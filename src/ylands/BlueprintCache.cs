/*
 * Loads blueprint text assets once per path, parses each into a Blueprint and hands out
 * integer-backed AssetIDs for them. Register fills two dictionaries in step, path to id and id to
 * entry, so a repeated path returns the existing id without reloading. Get looks an entry up by
 * id, and Clear unloads every cached text asset and empties both maps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public static class BlueprintCache
    {
        #region Entry

        public struct Entry
        {
            public string Path;
            public TextAsset TextAsset;
            public Blueprint Blueprint;

            public Entry(string path, TextAsset textAsset, Blueprint blueprint)
            {
                Path = path;
                TextAsset = textAsset;
                Blueprint = blueprint;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Ids start at 1 and only grow. Clear does not reset this, so ids issued after a Clear
        /// never repeat earlier ones.
        /// </summary>
        private static int m_NextId = 1;

        private static Dictionary<string, AssetID> ms_Map = new Dictionary<string, AssetID>();
        private static Dictionary<AssetID, Entry> ms_Entries = new Dictionary<AssetID, Entry>();

        #endregion

        #region Methods

        public static AssetID Register(string blueprintpath)
        {
            // The cache key is the path as given, without this prefix, while loading uses the
            // prefixed path.
            string path = "Yprints/" + blueprintpath;

            AssetID id;
            if (ms_Map.TryGetValue(blueprintpath, out id))
            {
                return id;
            }

            var asset = Base.Assets.AssetManager.Instance.Load(path);
            var textAsset = asset as TextAsset;
            if (asset == null)
            {
                Debug.LogError("invalid blueprint registration: " + path);
                return default(AssetID);
            }

            var data = textAsset.bytes;

            var blueprint = new Blueprint();
            blueprint.FromBytes(data, 0);

            // Entry and map are written only after loading and parsing, so a registration that
            // returns early caches nothing and a later call tries again.
            id = new AssetID(m_NextId++);
            ms_Entries[id] = new Entry(blueprintpath, textAsset, blueprint);
            ms_Map[blueprintpath] = id;

            return id;
        }

        public static Entry Get(AssetID id)
        {
            Entry entry;
            // An unknown id logs a warning and returns a default Entry with null fields rather
            // than throwing.
            if (!ms_Entries.TryGetValue(id, out entry))
            {
                Debug.LogWarning("invalid blueprint asset id: " + id);
            }

            return entry;
        }

        public static void Clear()
        {
            foreach (var entry in ms_Entries.Values)
            {
                Resources.UnloadAsset(entry.TextAsset);;
            }
            ms_Entries.Clear();
            ms_Map.Clear();
        }
        #endregion
    }
}
