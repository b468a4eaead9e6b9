/*
 * Root entry for the themes view. It lists a fixed sequence of fifteen class group entries,
 * fetched through CatalogEntryLibrary.GetClassEntry, so repeated calls reuse the same cached
 * entries until a library rebuild. The filter is ignored: each call appends all fifteen, whether
 * or not any entity carries the tag. Its name comes from the "items.category.themes" text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands.gui
{
    public sealed class CatalogThemesGroupEntry : CatalogRootOnlyEntryBase
    {
        public CatalogThemesGroupEntry()
        { }

        public override void CollectGroupSubentries(List<ICatalogEntry> outSubentries, CatalogEntryFilter filter)
        {
            // The order of these lines is the display order. Each tag is looked up by name, so a
            // new theme needs its own line here.
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("EGYPT")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("ALCHEMY")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("SEALIFE")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("WORKSTATIONS")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("FESTIVE")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("ENERGY")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("ART")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("CONTAINERS")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("ARMORS")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("WILD WEST")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("EXPLOSIVES")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("FIREARMS")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("AMMUNITION")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("LIGHT SOURCES")));
            outSubentries.Add(CatalogEntryLibrary.GetClassEntry(Tag.FromName("POWER ITEMS")));
        }

        public override string GetLocalizedSearchHint(CatalogFilterFlags currentFilterFlags)
        {
            return LocalizedName;
        }

        public override void RefreshLocalizedName()
        {
            LocalizedName = g.LangManager.GetTextValue("items.category.themes", false);
        }
    }
}
