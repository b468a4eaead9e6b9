/*
 * Root entry for the trending view. Like the favorites root, it lists whatever
 * CatalogEntryLibrary.CollectMatching yields for the filter, so the trending restriction must come
 * from the filter's OnlyTrending flag. Its name comes from the "items.category.newItems" text.
 */
using System.Collections.Generic;

namespace ylands.gui
{
    public sealed class CatalogTrendingGroupEntry : CatalogRootOnlyEntryBase
    {
        public CatalogTrendingGroupEntry()
        {
        }

        public override void CollectGroupSubentries(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            CatalogEntryLibrary.CollectMatching(outSubentries, filter);
        }

        public override string GetLocalizedSearchHint(CatalogFilterFlags currentFilterFlags)
        {
            return LocalizedName;
        }

        public override void RefreshLocalizedName()
        {
            LocalizedName = g.LangManager.GetTextValue("items.category.newItems", false);
        }
    }
}
