/*
 * Builds a static tree of catalog entries from the game database once, on first access: spawn
 * chains, animals, and a root list that mixes ungrouped entities with item-group entries. Every
 * public accessor calls Initialize first, and ReInit only clears the flag, so the next access
 * rebuilds everything. Entities that belong to any spawn chain are kept out of the per-entity
 * pass. Dummy, game-logic, unlisted, prefab-less and player entities are skipped. Localize
 * refreshes the names of every built entry and is hooked to language changes on each build.
 * CollectMatching walks the three top-level lists on behalf of the trending and favorites roots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands.gui
{
    public static class CatalogEntryLibrary
    {
        /// <summary>
        /// The default returns false, so every unlisted definition is skipped unless this is
        /// replaced.
        /// </summary>
        public static Func<DataDefinition, bool> ShowUnlistedDefinition = delegate { return false; };

        private static bool _initialized = false;
        private static CatalogThemesGroupEntry _themes;
        private static CatalogTrendingGroupEntry _trending;
        private static CatalogFavoritesGroupEntry _favorites;
        private static CatalogSpawnChainEntry[] _spawnChainEntries;
        private static ICatalogEntry[] _animalEntries;
        /// <summary>
        /// within root item list, groups and items are mixed all togeter.
        /// items are cataloged only if there's no matching item group.
        /// </summary>
        private static ICatalogEntry[] _rootItemsEntries;
        /// <summary>
        /// Class group entries keyed by tag value. GetClassEntry fills it on demand, and each
        /// rebuild replaces it.
        /// </summary>
        private static Dictionary<int, CatalogClassGroupEntry> _classes;


        public static CatalogThemesGroupEntry Themes
        {
            get
            {
                Initialize();
                return _themes;
            }
        }
        public static CatalogTrendingGroupEntry Trending
        {
            get
            {
                Initialize();
                return _trending;
            }
        }
        /// <summary>
        /// forgot to mention: removing favorite from this entry doesn't remove the target item :-(
        /// </summary>
        public static CatalogFavoritesGroupEntry Favorites_
        {
            get
            {
                Initialize();
                return _favorites;
            }
        }

        public static CatalogClassGroupEntry GetClassEntry(Tag clazz)
        {
            Initialize();
            CatalogClassGroupEntry candidate;
            // On a miss, a new entry is created and cached. Later calls with the same tag value
            // return that same instance until a rebuild.
            if (!_classes.TryGetValue(clazz.Value, out candidate))
            {
                var newEntry = new CatalogClassGroupEntry(clazz);
                _classes[clazz.Value] = newEntry;
                candidate = newEntry;
                // seems I was to lazy to push to the structure'ish way like the others:
                candidate.RefreshLocalizedName();// because there's no event handler subscription, _classes is a grow only container.
            }
            return candidate;
        }

        /// <summary>
        /// ordered for presentation. kind of good order a.t.m.
        /// </summary>
        public static ICatalogEntry[] AllAnimals
        {
            get
            {
                Initialize();
                return _animalEntries;
            }
        }

        /// <summary>
        /// should be shown before mixed root items
        /// </summary>
        public static CatalogSpawnChainEntry[] AllSpawnChains
        {
            get
            {
                Initialize();
                return _spawnChainEntries;
            }
        }

        public static ICatalogEntry[] AllOtherMixedTopLevelEntries
        {
            get
            {
                Initialize();
                return _rootItemsEntries;
            }
        }

        public static void CollectMatching(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            // Animals and spawn chains are visited only when the filter asks for them. The mixed
            // root list is always visited, and each of its entries applies its own kind check.
            if ((filter.Flags & CatalogFilterFlags.WithAnimals) != 0)
            {
                var entries = CatalogEntryLibrary.AllAnimals;
                for (int i = 0; i < entries.Length; i++)
                    entries[i].CollectThisSubentry(outSubentries, filter);
            }
            if ((filter.Flags & CatalogFilterFlags.WithSpawnChains) != 0)
            {
                var entries = CatalogEntryLibrary.AllSpawnChains;
                for (int i = 0; i < entries.Length; i++)
                    entries[i].CollectThisSubentry(outSubentries, filter);
            }
            {
                var entries = CatalogEntryLibrary.AllOtherMixedTopLevelEntries;
                for (int i = 0; i < entries.Length; i++)
                    entries[i].CollectThisSubentry(outSubentries, filter);
            }
        }

        #region initialization ====================================================

        /// <summary>
        /// for now, to be called when we dynamically register/unregister item slot classes.
        /// </summary>
        public static void ReInit()
        {
            // Only clears the flag. Initialize then rebuilds and resubscribes Localize to
            // OnLanguageChanged, keeping a single handler.
            _initialized = false;
        }

        private static void AddToGroupOrRoot(Dictionary<CatalogItemGroup, List<ICatalogEntry>> tmpGroups, List<ICatalogEntry> rootList, CatalogItemGroup cig, ICatalogEntry entry)
        {
            // Entries with no containing group go straight to the root list; otherwise they join
            // that group's list, which is created on first use.
            if (cig != null)
            {
                List<ICatalogEntry> groupList;
                if (!tmpGroups.TryGetValue(cig, out groupList))
                    tmpGroups[cig] = groupList = new List<ICatalogEntry>();
                groupList.Add(entry);
            }
            else
                rootList.Add(entry);
        }

        public static ICatalogEntry _CreateEntityEntry(EntityPrototype entity)
        {
            // Variant count is prefabs times 16 when colored, else prefabs. For example, 2 colored
            // prefabs give 32 and one plain prefab gives 1. A count of 1 yields a single plain
            // entry.
            int n = entity.WorldPrefabs.Length * (entity.HasColorVariants ? 16 : 1);
            // Colored building materials with several prefabs collapse to one plain entry without
            // variants.
            if (entity.WorldPrefabs.Length > 1 && entity.HasColorVariants && entity.Class.Contains(KnownTags.BuildingMaterials))
            {
                Debug.LogFormat("skipping color varians for " + entity.Name);
                n = 1;
            }

            ICatalogEntry entry;
            CatalogFilterFlags kind;
            var item = entity.GetFacet<ItemPrototype>();
            // The item facet wins over animal; everything else counts as a standalone entity.
            kind = CatalogFilterFlags.WithStandAloneEntities;
            if (item != null)
                kind = CatalogFilterFlags.WithItems;
            else if (entity is AnimalPrototype)
                kind = CatalogFilterFlags.WithAnimals;

            if (n > 1)
            {
                var variants = new CatalogEntityVariantEntry[n];
                int o = 0;
                // Variants are filled prefab by prefab, colors innermost, with o as the running
                // write index. The color loop's end switches between _END and Yellow depending on
                // HasColorVariants.
                var ec = entity.HasColorVariants ? ETextureColors._END : ETextureColors.Yellow;
                for (int i = 0; i < entity.WorldPrefabs.Length; i++)
                    for (var j = ETextureColors._BEGIN; j < ec; j++)
                        variants[o++] = new CatalogEntityVariantEntry(entity, new EntityVariantDescriptor(i, j), kind);
                int selfIndex = 0;
                // Only colored items pick a representative other than index 0; the item's
                // DefaultColor value is used directly as the index into variants.
                if (entity.HasColorVariants && item != null)
                    selfIndex = (int)item.DefaultColor;
                entry = new CatalogEntityVariantGroupEntry(variants, kind, selfIndex);
            }
            else
                entry = new CatalogEntityVariantEntry(entity, new EntityVariantDescriptor(), kind);

            return entry;
        }

        public static bool ShouldSkipGameLogic(EntityPrototype proto)
        {
            return proto.Class.Contains(KnownTags.GameLogic);
        }

        public static bool ShouldSkipUnlistedDefinition(DataDefinition d)
        {
            // Unlisted definitions are skipped unless the hook returns true for them.
            return d.Unlisted && !ShowUnlistedDefinition(d);
        }

        public static bool ShouldSkipEasterEgg(EntityPrototype proto)
        {
            return proto.Class.Contains(KnownTags.EasterEgg) && false;
        }

        // enumerate catalog entry library in a structure'ish way to make unity3d Ui.ScrollRect controller simple,
        // and present targetted group entries' subentries once they're about intended to be traversed.
        // In other words, this is not an enumeration for D3D render loop where input binding matters,
        // so we don't care about memory allocation during this lazy enumeration.
        static void Initialize()
        {
            if (_initialized)
                return;
            // Favorites are loaded before any entry is built, because the entry constructors query
            // CatalogFavorites.IsFavorite.
            CatalogFavorites.Load();

            _themes = new CatalogThemesGroupEntry();
            _trending = new CatalogTrendingGroupEntry();
            _favorites = new CatalogFavoritesGroupEntry();

            var groups = new Dictionary<CatalogItemGroup, List<ICatalogEntry>>();
            var rootItems = new List<ICatalogEntry>();

            var seenEntities = new HashSet<EntityPrototype>();
            var spawnChains = new List<CatalogSpawnChainEntry>();

            foreach (var chain in g.DB.SpawnChains)
            {
                // All link prototypes are recorded before the skip checks, so even a skipped chain
                // keeps its entities out of the entity pass below.
                foreach (var l in chain.Links)
                    seenEntities.Add(l.Prototype);
                // The skip checks look only at the first link's prototype.
                if (chain.Links[0].Prototype.Class.Contains(KnownTags.DummyObject))
                    continue;
                if (ShouldSkipGameLogic(chain.Links[0].Prototype))
                    continue;
                if (ShouldSkipEasterEgg(chain.Links[0].Prototype))
                    continue;
                if (ShouldSkipUnlistedDefinition(chain.Links[0].Prototype))
                    continue;

                var root = chain.Root.Prototype;
                var net = root.GetFacet<EntityEnergyNetworkNodeDesignation>();
                // An energy-network node chain with exactly two links becomes one standalone entry
                // for its root prototype, not a chain entry.
                if (net != null && chain.Links.Length == 2)
                {
                    rootItems.Add(new CatalogEntityVariantEntry(root, new EntityVariantDescriptor(), CatalogFilterFlags.WithStandAloneEntities));
                    continue;
                }
                spawnChains.Add(new CatalogSpawnChainEntry(chain));
            }

            _spawnChainEntries = spawnChains.ToArray();

            var animals = new List<ICatalogEntry>();

            foreach (var entity in g.DB.Entities)
            {
                if (seenEntities.Contains(entity))
                    continue;
                if (entity.Class.Contains(KnownTags.DummyObject))
                    continue;
                if (ShouldSkipGameLogic(entity))
                    continue;
                if (ShouldSkipEasterEgg(entity))
                    continue;
                if (ShouldSkipUnlistedDefinition(entity))
                    continue;
                if (entity.WorldPrefabs.Length == 0)
                    continue;
                if (entity is PlayerPrototype)
                    continue;

                var e = _CreateEntityEntry(entity);
                // Animals get their own list and never go into item groups.
                if (entity is AnimalPrototype)
                {
                    animals.Add(e);
                    continue;
                }

                AddToGroupOrRoot(groups, rootItems, g.DB.GetContainingGroup(entity), e);
            }

            _animalEntries = animals.ToArray();

            // Group entries are appended after all ungrouped entries, in dictionary enumeration
            // order.
            foreach (var kvp in groups)
                rootItems.Add(new CatalogItemGroupEntry(kvp.Key, kvp.Value.ToArray()));
            _rootItemsEntries = rootItems.ToArray();

            // The previous class entries are dropped, and GetClassEntry will create new ones.
            _classes = new Dictionary<int, CatalogClassGroupEntry>();

            // The flag is set before localization, so any accessor reached from there returns the
            // built data instead of starting another build.
            _initialized = true;

            LanguageManager.Instance.OnLanguageChanged -= Localize;
            LanguageManager.Instance.OnLanguageChanged += Localize;
            Localize();
        }


        /// <summary>
        /// Refreshes the root groups, chains, animals, mixed root entries and cached class entries.
        /// Group entries pass the refresh on to their own members.
        /// </summary>
        static void Localize()
        {
            _themes.RefreshLocalizedName();
            _trending.RefreshLocalizedName();
            _favorites.RefreshLocalizedName();
            for (int i = 0; i < _spawnChainEntries.Length; i++)
                _spawnChainEntries[i].RefreshLocalizedName();
            for (int i = 0; i < _animalEntries.Length; i++)
                _animalEntries[i].RefreshLocalizedName();
            for (int i = 0; i < _rootItemsEntries.Length; i++)
                _rootItemsEntries[i].RefreshLocalizedName();
            foreach (var c in _classes.Values)
                c.RefreshLocalizedName();
        }
        #endregion
    }
}
