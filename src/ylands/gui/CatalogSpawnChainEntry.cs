/*
 * Group entry for a spawn chain, with one member per link built through
 * CatalogEntryLibrary._CreateEntityEntry. The chain's trending and disabled flags are pushed down
 * to the members recursively, and each link prototype's TrendingVersion is raised to at least the
 * chain's. Text search picks the representative member by a growth-stage class read from prototype
 * names, then by the highest MaxHP.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands.gui
{
    public sealed class CatalogSpawnChainEntry : CatalogGenericGroupEntry
    {
        private SpawnChain _chain;

        public CatalogSpawnChainEntry(SpawnChain chain)
        {
            _chain = chain;
            // These fields are set before Initialize because SetEntryFlags below needs them;
            // Initialize then assigns the same values again.
            _trending = Trending.IsTrending(_chain.TrendingVersion);
            _favorite = CatalogFavorites.IsFavorite(_chain);
            _disabled = _chain.Disabled;
            if (_chain.CatalogIcon.IsValid)
                _groupIcon.Prefab = chain.CatalogIcon;
            var members = new List<ICatalogEntry>();
            for (int i = 0; i < chain.Links.Length; i++)
            {
                var ls = chain.Links[i];
                // This changes the shared prototype. For example, a chain version of 5 and a
                // prototype version of 3 give 5; a higher prototype version is kept.
                ls.Prototype.TrendingVersion = Mathf.Max(chain.TrendingVersion, ls.Prototype.TrendingVersion);
                var e = CatalogEntryLibrary._CreateEntityEntry(chain.Links[i].Prototype) as ACatalogEntry;
                SetEntryFlags(e, _trending, _disabled);
                members.Add(e);
            }
            Initialize(members.ToArray(), _trending, _favorite, _disabled);
        }

        private static void SetEntryFlags(ICatalogEntry ientry, bool trending, bool disable)
        {
            var entry = ientry as ACatalogEntry;
            if (entry != null)
            {
                // The flags are OR-ed in, so a member's own trending or disabled state is never
                // cleared.
                entry._trending |= trending;
                entry._disabled |= disable;
            }
            // Only CatalogGenericGroupEntry members are descended into.
            var groupEntry = entry as CatalogGenericGroupEntry;
            if (groupEntry != null)
                foreach (var m in groupEntry._members)
                    SetEntryFlags(m, trending, disable);
        }

        public override void RefreshLocalizedName()
        {
            // The name is looked up only when the chain has a CatalogName; otherwise
            // _localizedGroupName stays as it was.
            if (_chain.CatalogName != null)
                SpawnChainGlobalization.TryGetLocalizedCatalogName(_chain, out _localizedGroupName);
            for (int i = 0; i < _members.Length; i++)
                _members[i].RefreshLocalizedName();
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
                CatalogFavorites.SetFavorite(_chain, _favorite);
                foreach (var v in _members)
                    v.IsFavorite = value;
            }
        }

        public override void MatchFilterString(List<ICatalogEntry> outEntries, CatalogEntryFilter filter)
        {
            bool toplevelMatches = true;
            if (filter.OnlyTrending && !IsTrendingTransitively)
                toplevelMatches = false;
            if (filter.OnlyFavorite && !IsFavorite)
                toplevelMatches = false;

            var n = outEntries.Count;
            // With the best class starting at Worst, the first matching member is always accepted,
            // since every real sort class ranks below Worst.
            int bestHp = 0;
            var bestSortClass = SortClass.Worst;
            var links = _chain.Links;
            for (int i = 0; i < _members.Length; i++)
            {
                var ol = outEntries.Count;
                _members[i].MatchFilterString(outEntries, filter);
                // A member becomes the representative only if it produced a match and beats the
                // best so far.
                if (outEntries.Count > ol && PreferChallengerAsRepresentative(ref bestHp, ref bestSortClass, links[i].Prototype))
                    _matchStringShowHit = i;
            }
            // The collapse follows the same rule as the base class: only when the chain passes the
            // restrictions and more than one entry was added.
            if (toplevelMatches && outEntries.Count - n > 1)
            { // check how many of the members matches, and pass self instead, if and again if more than one matches:
                while (outEntries.Count != n)
                    outEntries.PopBack();
                outEntries.Add(this);
                LocalizedName = _members[_matchStringShowHit].LocalizedName;
                if (_groupIcon.Prefab.IsValid && _localizedGroupName != null && filter.Matches(_localizedGroupName))
                { // prefer nice localized name instead, recall that groupnames do not have convenient visuals in hotbar.
                    _matchStringShowHit = -1;
                    LocalizedName = _localizedGroupName;
                }
            }
        }

        /// <summary>
        /// Declaration order is preference order; a lower value wins.
        /// </summary>
        private enum SortClass : int
        {
            Ripe, Default, Young, Withered, Stump, Seed, Worst
        }

        private static bool PreferChallengerAsRepresentative(ref int bestHp, ref SortClass bestSortClass, EntityPrototype challenger)
        {
            var challSortClass = GetSortClass(challenger);
            // For example, holding Young with HP 50, a Ripe challenger with HP 10 wins because
            // Ripe ranks lower. In the same class, equal or lower HP loses, so the earlier member
            // is kept.
            if (challSortClass > bestSortClass)
                return false;
            if (challSortClass == bestSortClass && challenger.MaxHP <= bestHp)
                return false;
            // sloppy implementation, we don't know the growth model.
            bestHp = challenger.MaxHP;
            bestSortClass = challSortClass;
            return true;
        }

        private static SortClass GetSortClass(EntityPrototype proto)
        {
            // The checks are case-sensitive and stop at the first hit, so a name containing both
            // SEED and RIPE counts as Seed.
            if (proto.Name.Contains("SEED"))
                return SortClass.Seed;
            if (proto.Name.Contains("STUMP"))
                return SortClass.Stump;
            if (proto.Name.Contains("WITHERED"))
                return SortClass.Withered;
            if (proto.Name.Contains("YOUNG"))
                return SortClass.Young;
            if (proto.Name.Contains("RIPE"))
                return SortClass.Ripe;
            return SortClass.Default;
        }
    }
}
