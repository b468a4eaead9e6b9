/*
 * Same three values as CatalogFilterMode without Class, so each number is one lower.
 */
namespace ylands.gui
{
    public enum CatalogSpecialFilterMode
    {
        Trending,
        Favorites,
        Themes
    }
}
