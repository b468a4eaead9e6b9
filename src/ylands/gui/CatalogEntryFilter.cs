/*
 * Holds the criteria for a catalog query: entry kinds, a class tag, trending and favorite
 * restrictions, and search substrings. Entries combine its Matches overloads to decide what to
 * list. The overloads differ in precedence: the kind-aware one lets OnlyTrending decide on its own
 * and skips the class test whenever either restriction is set.
 */
using System;

namespace ylands.gui
{
    public struct CatalogEntryFilter
    {
        /// <summary>
        /// 'or'ed entry kind flags
        /// </summary>
        public CatalogFilterFlags Flags;
        public Tag Class;
        public bool OnlyTrending;
        public bool OnlyFavorite;

        /// <summary>
        /// set of substrings to match by 'AND' operator
        /// </summary>
        public string[] SearchString;

        public bool Matches(bool trending, bool favorite)
        {
            // Here both restrictions must hold when both are set, unlike the kind-aware overload
            // below.
            if (OnlyFavorite && !favorite)
                return false;
            if (OnlyTrending && !trending)
                return false;
            return true;
        }

        public bool Matches(TagSet classSet, bool trending, bool favorite)
        {
            return Matches(trending, favorite) && classSet.ContainsOrIvalid(Class);
        }

        public bool Matches(TagSet classSet)
        {
            return classSet.ContainsOrIvalid(Class);
        }

        public bool Matches(string name)
        {
            // Every substring in SearchString must occur in name.
            return MultiSubstringFilter.MatchesAllCultureInvariant(SearchString, name);
        }

        public bool Matches(TagSet classSet, bool trending, bool favorite, string name)
        {
            return Matches(classSet, trending, favorite) && Matches(name);
        }

        /// <summary>
        /// Checks the kind first. After that, OnlyTrending alone decides the result, then
        /// OnlyFavorite, and only then the class. For example, with both restrictions set, trending
        /// true and favorite false, the result is true.
        /// </summary>
        public bool Matches(TagSet clazz, bool trending, bool favorite, CatalogFilterFlags myKind)
        {
            if ((Flags & myKind) == 0)
                return false;

            if (OnlyTrending)
                return trending;

            if (OnlyFavorite)
                return favorite;

            return clazz.ContainsOrIvalid(Class);
        }
    }
}
