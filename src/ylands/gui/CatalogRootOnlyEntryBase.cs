/*
 * Base for top-level catalog roots (themes, trending, favorites) that only act as containers. They
 * report subentries, a name and a search hint. Flags, display data, hotbar data, focus hints, text
 * filtering and use as a subentry all throw NotSupportedException. Callers may only ask them for
 * their subentries and names. CatalogEntryLibrary.CollectMatching never reaches them, since they
 * are not in any of its lists.
 */
using System;
using System.Collections.Generic;

namespace ylands.gui
{
    public abstract class CatalogRootOnlyEntryBase : ICatalogEntry
    {
        protected CatalogRootOnlyEntryBase()
        {
        }

        public override CatalogFilterFlags Flags
        {
            get
            {
                throw new NotSupportedException("root only entries have no flags");
            }
        }

        public sealed override bool HasSubentries
        {
            get
            {
                return true;
            }
        }

        public override string GetLocalizedSearchHint(CatalogFilterFlags currentFilterFlags)
        {
            return LocalizedName;
        }

        public sealed override string GetLocalizedFocusHint()
        {
            throw new NotSupportedException("root only entries are never focused");
        }

        public sealed override void GetVisualSlotDisplayData(out SlotGoKey go, out CatalogEntryDisplayFlags flags, out string sizeText)
        {
            throw new NotSupportedException("root only entries are never displayed");
        }

        public sealed override HotbarSlotData CreateHotbarSlotData()
        {
            throw new NotSupportedException("root only entries are never dragged to hotbar");
        }

        public sealed override void MatchFilterString(List<ICatalogEntry> outEntries, CatalogEntryFilter filter)
        {
            throw new NotSupportedException("root only entries are never filtered");
        }

        public sealed override void CollectThisSubentry(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            throw new NotSupportedException("root only entries are never subentries");
        }

        /// <summary>
        /// Favoriting is off: the getter always returns false and the setter ignores the value, in
        /// line with SupportsFavoriting.
        /// </summary>
        public override bool IsFavorite
        {
            get
            {
                return false;
            }
            set
            {
                // no op
            }
        }
        public override bool SupportsFavoriting
        {
            get
            {
                return false;
            }
        }
    }
}
