/*
 * Catalog filter choices; Class is zero, the default.
 */
namespace ylands.gui
{
    public enum CatalogFilterMode
    {
        Class,
        Trending,
        Favorites,
        Themes
    }
}
