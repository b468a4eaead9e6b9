/*
 * The abstract base for catalog entries. It holds a localized name plus the operations a catalog
 * needs for display, filtering, grouping into subentries, favoriting and conversion into hotbar
 * slot data. The name is also the default focus hint and the ToString result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands.gui
{
    public abstract class ICatalogEntry
    {
        public string LocalizedName;

        public virtual string GetLocalizedFocusHint()
        {
            return LocalizedName;
        }

        public abstract void GetVisualSlotDisplayData(out SlotGoKey go, out CatalogEntryDisplayFlags flags, out string sizeText);
        public abstract void RefreshLocalizedName();

        public abstract bool HasSubentries { get; }
        public abstract void CollectGroupSubentries(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter);
        public abstract void CollectThisSubentry(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter);

        public abstract string GetLocalizedSearchHint(CatalogFilterFlags currentFilterFlags);

        public abstract void MatchFilterString(List<ICatalogEntry> outEntries, CatalogEntryFilter filter);

        public abstract bool SupportsFavoriting { get; }
        public abstract bool IsFavorite { get; set; }
        public abstract CatalogFilterFlags Flags { get; }

        public bool ToggleFavorite()
        {
            // Flips the flag through the property setter and returns the new value, so false
            // becomes true and true is returned.
            return IsFavorite = !IsFavorite;
        }

        public abstract HotbarSlotData CreateHotbarSlotData();

        public override string ToString()
        {
            return LocalizedName;
        }

        public static Item GetItemIfExists(ICatalogEntry entry)
        {
            // Builds hotbar slot data only to inspect its type. Any content that is not an item
            // gives null.
            HotbarSlotData spot = entry.CreateHotbarSlotData();
            if(spot.Type == HotbarSlotContentType.ITEM)
            {
                return spot.Item;
            }

            return null;
        }
    }
}
