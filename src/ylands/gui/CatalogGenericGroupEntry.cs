/*
 * Base for catalog entries that bundle member entries; subclasses call Initialize with the members
 * and the group's flags. Initialize merges the members' kind flags and becomes the parent of each
 * ACatalogEntry member. _matchStringShowHit chooses which member represents the group after a text
 * search. Otherwise the group icon and name are used, or the first member as a fallback. Both
 * collection and text matching collapse to the group itself when more than one member would be
 * listed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands.gui
{
    public abstract class CatalogGenericGroupEntry : ACatalogEntry
    {
        public ICatalogEntry[] _members;

        /// <summary>
        /// Index of the member that represents the group, or -1 when the group's own name and icon
        /// are used. Only MatchFilterString sets it; before any search the field's default of 0
        /// selects the first member.
        /// </summary>
        protected int _matchStringShowHit;
        protected string _localizedGroupName;
        protected SlotGoKey _groupIcon;

        protected CatalogGenericGroupEntry()
        {
        }

        protected void Initialize(ICatalogEntry[] members, bool trending, bool favorite, bool disabled)
        {
            _trending = trending;
            _favorite = favorite;
            _disabled = disabled;
            _members = members;
            // The group's kind flags are the OR of its members', so a filter for any member's kind
            // reaches the group.
            for (int i = 0; i < _members.Length; i++)
            {
                _flags |= _members[i].Flags;
                var ace = _members[i] as ACatalogEntry;
                if (ace != null)
                    ace._parent = this;
            }
        }

        public sealed override bool HasSubentries
        {
            get
            {
                return true;
            }
        }

        public override string GetLocalizedFocusHint()
        {
            if (_matchStringShowHit >= 0) // applies when RefreshLocalizedSearchHint
                return _members[_matchStringShowHit].GetLocalizedFocusHint();
            if (_localizedGroupName != null)
                return _localizedGroupName;
            // we have no name for the group.. pass to somewhere where this should not happen.
            return _members[0].GetLocalizedFocusHint();
        }

        public override HotbarSlotData CreateHotbarSlotData()
        {
            // Mathf.Max maps -1 to 0, so a group shown under its own name drags its first member
            // to the hotbar.
            return _members[Mathf.Max(0, _matchStringShowHit)].CreateHotbarSlotData();
        }

        public override void GetVisualSlotDisplayData(out SlotGoKey go, out CatalogEntryDisplayFlags flags, out string sizeText)
        {
            sizeText = string.Empty;
            if (_matchStringShowHit >= 0) // applies when RefreshLocalizedSearchHint
            {
                _members[_matchStringShowHit].GetVisualSlotDisplayData(out go, out flags, out sizeText);
            }
            else if (_groupIcon.Prefab.IsValid)
            {
                go = _groupIcon;
                flags = CatalogEntryDisplayFlags.None;
                // A group icon leaves sizeText null, while the other paths take it from a member.
                sizeText = null;
            }
            else
            {
                // pass down from group members:
                _members[0].GetVisualSlotDisplayData(out go, out flags, out sizeText);
            }
            // gather eventual flags, as they're applicable to groups as well:
            if (_disabled)
                flags |= CatalogEntryDisplayFlags.Disabled;
            if (_trending)
                flags |= CatalogEntryDisplayFlags.Trending;
            if (_favorite)
                flags |= CatalogEntryDisplayFlags.Favorite;
        }

        public override string GetLocalizedSearchHint(CatalogFilterFlags currentFilterFlags)
        {
            return LocalizedName;
        }

        public sealed override void CollectGroupSubentries(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            for (int i = 0; i < _members.Length; i++)
                _members[i].CollectThisSubentry(outSubentries, filter);
        }

        public override void CollectThisSubentry(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            if ((filter.Flags & _flags) == 0)
                return;
            // When the group itself is flagged, it stands for all members; otherwise the members
            // are asked one by one, so individually flagged members still appear.
            if (filter.OnlyTrending)
            {
                if (_trending)
                    outSubentries.Add(this);
                else
                {
                    for (int i = 0; i < _members.Length; i++)
                        _members[i].CollectThisSubentry(outSubentries, filter);
                }
            }
            else if (filter.OnlyFavorite)
            {
                if (_favorite)
                    outSubentries.Add(this);
                else
                {
                    for (int i = 0; i < _members.Length; i++)
                        _members[i].CollectThisSubentry(outSubentries, filter);
                }
            }
            else
            { // check how many of the members matches, and pass self instead, if and again if more than one matches:
                // For example, with members A, B and C where A and B each add one entry: after B
                // the count grows by 2, both are popped, and the group is added instead. A single
                // match stays as that member. One member adding two entries also triggers the
                // collapse.
                var n = outSubentries.Count;
                for (int i = 0; i < _members.Length; i++)
                {
                    _members[i].CollectThisSubentry(outSubentries, filter);
                    if (outSubentries.Count - n > 1)
                    {
                        while (outSubentries.Count != n)
                            outSubentries.PopBack();
                        outSubentries.Add(this);
                        break;
                    }
                }
            }
        }

        public override void MatchFilterString(List<ICatalogEntry> outEntries, CatalogEntryFilter filter)
        {
            // Reset on every search, so a stale representative is never used.
            _matchStringShowHit = -1;
            // The collapse into the group is allowed only when the group passes the trending and
            // favorite restrictions; otherwise member matches stay separate.
            bool toplevelMatchFilterBase = true;
            if (filter.OnlyTrending && !IsTrendingTransitively)
                toplevelMatchFilterBase = false;
            if (filter.OnlyFavorite && !IsFavorite)
                toplevelMatchFilterBase = false;

            var n = outEntries.Count;
            for (int i = 0; i < _members.Length; i++)
            {
                _members[i].MatchFilterString(outEntries, filter);
                // The first member that produced a match becomes the representative.
                if (outEntries.Count > n && _matchStringShowHit < 0)
                    _matchStringShowHit = i;
    
                if (toplevelMatchFilterBase && outEntries.Count - n > 1)
			    {
                    // check how many of the members matches, and pass self instead, if and again if more than one matches:
                    while (outEntries.Count != n)
                        outEntries.PopBack();
                    outEntries.Add(this);
                    // The group takes the representative's name. The group's own localized name
                    // replaces it only when the group has an icon and that name matches the search
                    // too.
                    LocalizedName = _members[_matchStringShowHit].LocalizedName;
                    if (_groupIcon.Prefab.IsValid && _localizedGroupName != null && filter.Matches(_localizedGroupName))
                    { // prefer nice localized name instead, recall that groupnames do not have convenient visuals in hotbar.
                        LocalizedName = _localizedGroupName;
                        _matchStringShowHit = -1;
                    }
                    break;
                }
            }
        }
    }
}
