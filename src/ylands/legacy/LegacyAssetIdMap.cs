/*
 * Translates asset ids saved by older data versions into current ids, using tables of id pairs
 * loaded from text assets. Initialize loads the pre-26 item table and the two entity tables (from
 * versions 26 and 30) into static fields. UpgradePre26LegacyItemId and UpgradeEntityId read those
 * fields directly, so Initialize or the matching getters must have run first. Each table holds one
 * "old new" integer pair per line; ReadIdMap reads that format and WriteIdMap writes it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using Base.Assets;

namespace ylands.legacy
{
    public static class LegacyAssetIdMap
    {
        static Dictionary<AssetID, AssetID> _30To31Entities;
        static Dictionary<AssetID, AssetID> _26To27Entities;

        static Dictionary<AssetID, AssetID> _pre26Item;
        static Dictionary<AssetID, AssetID> _pre26ItemRev;

        public static void Initialize()
        {
            if (_pre26Item == null)
            {
                GetPre26ItemIdMap();
                Get26To27EntityIdMap();
                Get30To31EntityIdMap();
            }
        }

        static Dictionary<AssetID, AssetID> GetPre26ItemIdMap()
        {
            if (_pre26Item == null)
            {
                TextAsset asset = AssetManager.Instance.Load<TextAsset>("Definitions/LegacyItemAssetIdMap");

                using (StringReader reader = new StringReader(asset.text))
                {
                    _pre26Item = ReadIdMap(reader);
                }
            }

            return _pre26Item;
        }

        public static Dictionary<AssetID, AssetID> GetPre26ItemIdReverseMap()
        {
            if (_pre26ItemRev == null)
            {
                _pre26ItemRev = new Dictionary<AssetID, AssetID>();
                foreach (var kv in GetPre26ItemIdMap())
                {
                    // If two old ids map to the same new id, e.g. 5 to 9 and 7 to 9, only one of
                    // them ends up as the reverse entry for 9.
                    _pre26ItemRev[kv.Value] = kv.Key;
                }
            }

            return _pre26ItemRev;
        }

        public static AssetID UpgradePre26LegacyItemId(AssetID id)
        {
            // On a miss, newId is default(AssetID), and the IsValid check decides whether it goes
            // on to the entity upgrade or is returned as it is.
            _pre26Item.TryGetValue(id, out AssetID newId);
            if (newId.IsValid)
            {
                // An item id taken from the pre-26 table is then treated as a version-26 entity
                // id, so it also passes through both entity tables.
                return UpgradeEntityId(newId, 26);
            }
            else
            {
                return newId;
            }
        }

        public static AssetID UpgradeEntityId(AssetID id, int sourceVersion)
        {
            AssetID newId;

            // Version 26 or lower applies the 26 table and then the 30 table. Versions 27 to 30
            // apply only the 30 table, and 31 or higher returns the id unchanged. For example,
            // with 100 to 200 in the first table and 200 to 300 in the second, id 100 from version
            // 26 becomes 300.
            if (sourceVersion <= 30)
            {
                if (sourceVersion <= 26)
                {
                    if (_26To27Entities.TryGetValue(id, out newId))
                    {
                        id = newId;
                    }
                }

                if (_30To31Entities.TryGetValue(id, out newId))
                {
                    id = newId;
                }
            }

            return id;
        }

        public static Dictionary<AssetID, AssetID> Get26To27EntityIdMap()
        {
            return _26To27Entities ?? (_26To27Entities = LoadIdMap(26));
        }

        public static Dictionary<AssetID, AssetID> Get30To31EntityIdMap()
        {
            return _30To31Entities ?? (_30To31Entities = LoadIdMap(30));
        }

        public static Dictionary<AssetID, AssetID> LoadIdMap(int fromVersion)
        {
            TextAsset asset = AssetManager.Instance.Load<TextAsset>("Definitions/EntityIdMap" + fromVersion);
            // A missing asset gives an empty map, so lookups miss and ids pass through unchanged.
            if (asset)
            {
                using (StringReader reader = new StringReader(asset.text))
                {
                    return ReadIdMap(reader);
                }
            }
            else
            {
                return (new Dictionary<AssetID, AssetID>());
            }
        }

        public static void StoreIdMap(Dictionary<AssetID, AssetID> map, int fromVersion)
        {
            string path = ResourcePath.InFS("Definitions/EntityIdMap" + fromVersion + ".txt");

            // The false argument overwrites any existing file instead of appending to it.
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                WriteIdMap(map, writer);
            }
        }

        public static Dictionary<AssetID, AssetID> ReadIdMap(TextReader reader)
        {
            Dictionary<AssetID, AssetID> results = new Dictionary<AssetID, AssetID>();

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Split() with no arguments splits on whitespace. A blank line or one with a
                // single token throws, and a repeated old id keeps the later pair.
                string[] parts = line.Split();
                results[new AssetID(int.Parse(parts[0]))] = new AssetID(int.Parse(parts[1]));
            }

            return results;
        }

        public static void WriteIdMap(Dictionary<AssetID, AssetID> ids, TextWriter writer)
        {
            foreach (var kv in ids)
            {
                // ReadIdMap parses each side with int.Parse, so a written file reads back only if
                // AssetID.ToString produces a plain integer.
                writer.WriteLine("{0} {1}", kv.Key.ToString(), kv.Value.ToString());
            }
        }
    }
}
