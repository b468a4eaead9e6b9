/*
 * Root-only entry for the favorites view. It lists whatever CatalogEntryLibrary.CollectMatching
 * yields for the given filter, so the favorites restriction must come from the filter's
 * OnlyFavorite flag. Its name comes from the "themes.favorites" text.
 */
using System.Collections.Generic;

namespace ylands.gui
{
    public class CatalogFavoritesGroupEntry : CatalogRootOnlyEntryBase
    {
        public CatalogFavoritesGroupEntry()
        { }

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
            LocalizedName = LanguageManager.Instance.GetTextValue("themes.favorites", false);
        }
    }
}
