/*
 * Keeps the player's favorite catalog item groups, item variants and spawn chains in memory and
 * stores them as an XML file in the root save folder. Load must run before any IsFavorite or
 * SetFavorite call, because those read _data, which stays null until Load fills it. Edits change
 * only the in-memory sets and reach disk when Save runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ylands.persistence;
using UnityEngine;

namespace ylands
{
    public static class CatalogFavorites
    {
        private const string FileName = "favorites.xml";

        private static Data _data; 

        public static bool IsFavorite(CatalogItemGroup group)
        {
            // IDs are cast to int, and groups and spawn chains sit in separate sets, so the same
            // number in both does not clash.
            return _data.CatalogItemGroups.Contains((int)group.ID);
        }

        public static void SetFavorite(CatalogItemGroup proto, bool favorite)
        {
            DoSetFavorite(_data.CatalogItemGroups, (int)proto.ID, favorite);
        }

        public static bool IsFavorite(EntityVariantId id)
        {
            // A new key is built from the prototype id and variant code, and it matches a stored
            // entry through the struct's Equals and GetHashCode.
            return _data.CatalogVariants.Contains(new CatalogItemVariantReference
            {
                BaseItem = (int)id.PrototypeId,
                Variant = id.Variant.Code,
            });
        }

        public static void SetFavorite(EntityVariantId id, bool favorite)
        {
            DoSetFavorite(_data.CatalogVariants, new CatalogItemVariantReference
            {
                BaseItem = (int)id.PrototypeId,
                Variant = id.Variant.Code,
            }, favorite);
        }

        public static bool IsFavorite(SpawnChain sc)
        {
            return _data.SpawnChains.Contains((int)sc.ID);
        }

        public static void SetFavorite(SpawnChain sc, bool favorite)
        {
            DoSetFavorite(_data.SpawnChains, (int)sc.ID, favorite);
        }

        /// <summary>
        /// HashSet Add ignores a value already present and Remove ignores a missing one, so setting
        /// the same state twice changes nothing.
        /// </summary>
        private static void DoSetFavorite<T>(HashSet<T> set, T value, bool makeFavorite)
        {
            if (makeFavorite)
            {
                set.Add(value);
            }
            else
            {
                set.Remove(value);
            }
        }

        public static void Load()
        {
            // A second call keeps the loaded data and any unsaved edits instead of rereading the
            // file.
            if( _data != null )
            {
                return;
            }

            Data data = null;

            string filePath = Path.Combine(YSaveManager.RootSaveFolder, FileName);

            try
            {
                if (File.Exists(filePath))
                {
                    data = (Data)XmlPersistence.ReadFileAsObject(filePath, g.DB._GetLoadContextChecked());
                }
            }
            catch( Exception exc )
            {
                // An unreadable file is not fatal: the exception is logged, data stays null, and a
                // fresh empty Data is used below.
                UnityEngine.Debug.LogException(exc);
            }

            if( data == null )
            {
                // Nothing is written here; the file first appears on the next Save.
                data = new Data();
                UnityEngine.Debug.Log("creating new favorites file");
            }

            _data = data;
        }

        public static void Save()
        {
            string filePath = Path.Combine(YSaveManager.RootSaveFolder, FileName);

            try
            {
                // Replaces the file with the current sets; a failed write is only logged and the
                // in-memory favorites stay as they are.
                XmlPersistence.WriteObjectAsFile(_data, filePath);
            }
            catch (System.Exception exc)
            {
                UnityEngine.Debug.LogException(exc);
            }
        }

        [DataVersion(0)]
        private struct SpawnChainLinkReference : IEquatable<SpawnChainLinkReference>
        {
            public int Chain;
            public string LinkId;

            public override int GetHashCode()
            {
                return 13 * Chain + LinkId.GetHashCode();
            }

            public bool Equals(SpawnChainLinkReference other)
            {
                return Chain == other.Chain && LinkId == other.LinkId;
            }
        }

        [DataVersion(0)]
        private struct CatalogItemVariantReference : IEquatable<CatalogItemVariantReference>
        {
            public int BaseItem;
            public int Variant;

            public override int GetHashCode()
            {
                // Example: BaseItem 5 with Variant 2 hashes to 13 * 5 + 2 = 67; equal fields
                // always give equal hashes, which HashSet needs before it calls Equals.
                return 13 * BaseItem + Variant;
            }

            public bool Equals(CatalogItemVariantReference other)
            {
                return BaseItem == other.BaseItem && Variant == other.Variant;
            }
        }

        [DataVersion(0)]
        private sealed class Data
        {
            public HashSet<int> CatalogItemGroups = new HashSet<int>();
            public HashSet<CatalogItemVariantReference> CatalogVariants = new HashSet<CatalogItemVariantReference>();
            public HashSet<int> SpawnChains = new HashSet<int>();
        }
    }
}
