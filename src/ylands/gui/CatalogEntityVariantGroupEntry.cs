/*
 * Groups all variant entries of one entity prototype (one per prefab and color) under a single
 * catalog entry that stands in for them. The constructor takes the variant array, makes itself the
 * parent of each variant, and reads the trending flag and the favorite flag, which is stored under
 * the entity's random-variant id. Display, hotbar and focus-hint calls are forwarded to the
 * variant at _selfIndex. Favoriting and name refresh act on the group and copy their result to
 * every variant. The filter-collection methods either return the group as one entry or list its
 * variants.
 */
using System.Collections.Generic;

namespace ylands.gui
{
    public class CatalogEntityVariantGroupEntry : ACatalogEntry
    {
        /// <summary>
        /// Prototype of all our variants
        /// </summary>
        public EntityPrototype _entity;
        /// <summary>
        /// Every element is expected to share the same prototype; the constructor reads it from
        /// element 0, so the array must not be empty.
        /// </summary>
        public CatalogEntityVariantEntry[] _variants;
        /// <summary>
        /// as given by constructor, must be set along entity variants on change
        /// </summary>
        public int _selfIndex;

        /// <param name="selfVariantIndex">variant index shown as group representative</param>
        public CatalogEntityVariantGroupEntry(CatalogEntityVariantEntry[] children, CatalogFilterFlags flags, int selfVariantIndex)
        {
            _variants = children;
            _entity = children[0]._entity;
            _flags = flags;
            // One favorite key covers the whole group: the entity id with the Random descriptor,
            // not any specific variant.
            _favorite = CatalogFavorites.IsFavorite(new EntityVariantId(_entity.ID, EntityVariantDescriptor.Random));
            _trending = Trending.IsTrending(_entity.TrendingVersion);
            _selfIndex = selfVariantIndex;
            foreach (var v in _variants)
                v._parent = this;
        }

        public override void GetVisualSlotDisplayData(out SlotGoKey go, out CatalogEntryDisplayFlags flags, out string sizeText)
        {
            // Takes the representative variant's visuals and flags, then clears Favorite unless
            // the group itself reports favorite, so a favorited single variant does not mark the
            // group.
            _variants[_selfIndex].GetVisualSlotDisplayData(out go, out flags, out sizeText);
            if (!IsFavorite)
            {
                flags &= ~CatalogEntryDisplayFlags.Favorite;
            }
        }

        public override HotbarSlotData CreateHotbarSlotData()
        {
            return _variants[_selfIndex].CreateHotbarSlotData();
        }

        public override bool SupportsFavoriting
        {
            get
            {
                return true;
            }
        }
        public override bool IsFavorite
        {
            set
            {
                _favorite = value;
                // Persists the group's own flag, then assigns the same value to every variant, so
                // toggling the group toggles all of them.
                CatalogFavorites.SetFavorite(new EntityVariantId(_entity.ID, EntityVariantDescriptor.Random), _favorite);
                foreach (var v in _variants)
                    v.IsFavorite = value;
            }
        }

        public override void RefreshLocalizedName()
        {
            LocalizedName = _entity.NameTr;
            // Every variant gets the entity's name rather than a name of its own.
            for (int i = 0; i < _variants.Length; i++)
                _variants[i].LocalizedName = LocalizedName;
        }

        public override string GetLocalizedFocusHint()
        {
            return _variants[_selfIndex].GetLocalizedFocusHint();
        }

        public override string GetLocalizedSearchHint(CatalogFilterFlags currentFilterFlags)
        {
            // The hint is the entity name followed by the localized "itemHint.colorVariants" text;
            // currentFilterFlags is not used.
            var plural = g.LangManager.GetTextValue("itemHint.colorVariants", false);
            return LocalizedName + " " + plural;
        }

        public override void CollectGroupSubentries(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            // Nothing is listed when the filter asks for none of this group's kinds.
            if ((_flags & filter.Flags) == 0)
                return;

            // OnlyTrending takes precedence over OnlyFavorite: a trending group lists all
            // variants, and a non-trending group lists none.
            if (filter.OnlyTrending)
            {
                if (!_trending)
                    return;
            }
            else if (filter.OnlyFavorite)
            {
                // With favorites only, just the variants that are favorite themselves are listed,
                // whatever the group's own flag is.
                for (int i = 0; i < _variants.Length; i++)
                    if (_variants[i].IsFavorite)
                        outSubentries.Add(_variants[i]);
                return;
            }
            else if (!_entity.Class.ContainsOrIvalid(filter.Class))
                return;

            // Reached when the trending check passes, or when there is no restriction and the
            // class matches.
            for (int i = 0; i < _variants.Length; i++)
                outSubentries.Add(_variants[i]);
        }

        public override void MatchFilterString(List<ICatalogEntry> outEntries, CatalogEntryFilter filter)
        {
            // The group is added once when both the kind/class/trending/favorite test and the name
            // test pass; variants are not matched individually.
            if (filter.Matches(_entity.Class, IsTrendingTransitively, IsFavoriteTransitively, _flags) && filter.Matches(LocalizedName))
                outEntries.Add(this);
        }

        public override void CollectThisSubentry(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            if ((_flags & filter.Flags) == 0)
                return;

            if (filter.OnlyTrending)
            {
                // With trending only, the whole group is added or nothing.
                if (_trending)
                    outSubentries.Add(this);
            }
            else if (filter.OnlyFavorite)
            {
                // A favorite group stands for all its variants; otherwise each individually
                // favorited variant is added on its own.
                if (IsFavorite)
                    outSubentries.Add(this);
                else
                    foreach (var variant in _variants)
                        if (variant.IsFavorite)
                            outSubentries.Add(variant);
            }
            else if (_entity.Class.ContainsOrIvalid(filter.Class))
                outSubentries.Add(this);
        }

        public sealed override bool HasSubentries
        {
            get
            {
                return true;
            }
        }
    }
}
