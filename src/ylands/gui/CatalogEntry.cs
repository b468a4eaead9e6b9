/*
 * Defines two catalog entry kinds: a class group, which is expandable and pulls its children from
 * CatalogEntryLibrary through a filter, and a single entity variant, which is a leaf. Both supply
 * the localized name used for search and focus hints, the data for drawing their slot, and the
 * hotbar slot data they produce. The variant also caches its favorite, trending and disabled state
 * at construction and uses it both for filtering and for display flags.
 */
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace ylands.gui
{
    public sealed class CatalogClassGroupEntry : ICatalogEntry
    {
        public Tag _myClass;

        public CatalogClassGroupEntry(Tag myClass) {
            _myClass = myClass;
        }

        public sealed override bool HasSubentries {
            get { return true; }
        }

        public override string GetLocalizedSearchHint(CatalogFilterFlags currentFilterFlags)
        {
            return LocalizedName;
        }

        public override void RefreshLocalizedName()
        {
            if (_myClass.IsValid) {
                LocalizedName = _myClass.Info.NameTr;
            }
            else {
                // An invalid tag gets the localized text for the items.category.all key instead of
                // a class name.
                LocalizedName = LanguageManager.Instance.GetTextValue("items.category.all", false);
            }
        }
        
        public override void CollectGroupSubentries(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            if (filter.Class != _myClass) {
                // A mismatch is only logged; collection still runs with the given filter.
                Debug.LogErrorFormat("class missmatch: {0}x{1}", filter.Class, _myClass);
            }
            CatalogEntryLibrary.CollectMatching(outSubentries, filter);
        }

        public override HotbarSlotData CreateHotbarSlotData()
        {
            return new HotbarSlotData();
        }

        public override void GetVisualSlotDisplayData(out SlotGoKey go, out CatalogEntryDisplayFlags flags, out string sizeText)
        {
            // Without a valid class, the slot shows PrefabReference.INVALID.
            var prefab = PrefabReference.INVALID;
            if (_myClass.IsValid)
            {
                prefab = _myClass.Info.Prefab;
            }
            go = new SlotGoKey { Prefab = prefab};
            flags = CatalogEntryDisplayFlags.None;
            sizeText = string.Empty;
        }

        public override bool IsFavorite {
            get { return false; }
            set {}
        }

        public override bool SupportsFavoriting {
            get { return false; }
        }

        /// <summary>
        /// A class group holds whatever the library has of its class, so it carries every flag.
        /// </summary>
        public override CatalogFilterFlags Flags {
            get { return CatalogFilterFlags.WithEverything; }
        }

        public override string GetLocalizedFocusHint()
        {
            return LocalizedName;
        }

        public override void CollectThisSubentry(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            // Added regardless of the filter, unlike the variant entry.
            outSubentries.Add(this);
        }

        public override void MatchFilterString(List<ICatalogEntry> outEntries, CatalogEntryFilter filter)
        {
            // Only the name is tested, not class, trending or favorite state.
            if (filter.Matches(LocalizedName)) {
                outEntries.Add(this);
            }
        }
    }

    public class CatalogEntityVariantEntry : ACatalogEntry
    {
        public EntityPrototype _entity;
        public EntityVariantDescriptor _variant;

        public CatalogEntityVariantEntry(EntityPrototype entity, EntityVariantDescriptor variant, CatalogFilterFlags flags) {
            _entity = entity;
            _variant = variant;
            // Favorite, trending and disabled are read once here; only the IsFavorite setter
            // updates one of them later.
            _favorite = CatalogFavorites.IsFavorite(new EntityVariantId(_entity.ID, _variant));
            _flags = flags;
            _trending = Trending.IsTrending(_entity.TrendingVersion);
            _disabled = entity.Disabled;
        }

        public override string GetLocalizedSearchHint(CatalogFilterFlags currentFilterFlags)
        {
            return LocalizedName;
        }

        public override HotbarSlotData CreateHotbarSlotData()
        {
            // Animal and vehicle prototypes are checked before the item facet, so they keep their
            // own slot data even if they carry one. Other items use the variant instance from the
            // database, and everything else falls back to the plain entity and variant.
            if (_entity is AnimalPrototype) {
                return new HotbarSlotData((AnimalPrototype)_entity, _variant);
            }
            
            if (_entity is VehiclePrototype) {
                return new HotbarSlotData((VehiclePrototype)_entity, _variant);
            }

            var itemVariant = _entity.GetFacet<ItemPrototype>();
            if (itemVariant != null) {
                var item = g.DB.GetItemVariantInstance(new EntityVariantId(_entity.ID, _variant));
                return new HotbarSlotData(item);
            } 
            return new HotbarSlotData(_entity, _variant);
        }

        public override void RefreshLocalizedName()
        {
            LocalizedName = _entity.NameTr;
        }

        public override string GetLocalizedFocusHint() {
            var text = LocalizedName;
			var itemFacet = _entity.GetFacet<ItemPrototype>();
			if (itemFacet != null) {
                var desc = itemFacet.DescriptionTr;
                if (!string.IsNullOrEmpty(desc)) {
                    // For example, name "Axe" with description "Sharp" gives
                    // "Axe\n<color=#817569>[Sharp]</color>", followed by any passive skill text.
                    text += "\n<color=#817569>[" + desc + "]</color>";
                }
                text += CPassiveSkillsTools.GetItemPassiveBoolSkillDesc(itemFacet);
            }
            return text;
        }
        
        public override void GetVisualSlotDisplayData(out SlotGoKey go, out CatalogEntryDisplayFlags flags, out string sizeText)
        {
            go = SlotGoKey.FromEntityVariant(_entity, _variant);
            flags = CatalogEntryDisplayFlags.None;
            // Flags combine, so a disabled favorite gets Disabled | Favorite.
            if (_disabled) {
                flags |= CatalogEntryDisplayFlags.Disabled;
            }
            if (_trending) {
                flags |= CatalogEntryDisplayFlags.Trending;
            }
            if (_favorite) {
                flags |= CatalogEntryDisplayFlags.Favorite;
            }
			var itemFacet = _entity.GetFacet<ItemPrototype>();
            // Size text exists only for entities with an item facet.
            sizeText = itemFacet != null ? ItemUtils.GetBuildingMatBlockSizeString(itemFacet) : string.Empty;
        }

        public override bool SupportsFavoriting {
            get { return true; }
        }

        public override bool IsFavorite {
            set {
                _favorite = value;
                // Also stores the change in CatalogFavorites, keyed by entity ID and variant.
                CatalogFavorites.SetFavorite(new EntityVariantId(_entity.ID, _variant), _favorite);
            }
        }

        public override void CollectThisSubentry(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            // Filters on the values cached at construction together with the flags passed in.
            if (filter.Matches(_entity.Class, _trending, _favorite, _flags)) {
                outSubentries.Add(this);
            }
        }

        public override CatalogFilterFlags Flags
        {
            get { return _flags; }
        }

        public override void MatchFilterString(List<ICatalogEntry> outEntries, CatalogEntryFilter filter)
        {
            // Unlike CollectThisSubentry, this checks IsTrendingTransitively and IsFavorite, and
            // it also requires the localized name to match.
            if (filter.Matches(_entity.Class, IsTrendingTransitively, IsFavorite, _flags) && filter.Matches(LocalizedName)) {
                outEntries.Add(this);
            }
        }

        public override bool HasSubentries
        {
            get { return false; }
        }

        public override void CollectGroupSubentries(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            // HasSubentries is false, so callers must check it before asking to expand.
            throw new System.NotSupportedException("variant entries are never expanded");
        }
    }
}
