/*
 * Display flags as powers of two; None is 1, not zero.
 */
namespace ylands.gui {
    public enum CatalogEntryDisplayFlags
    {
        None=1<<0,
        Disabled=1<<1,
        Trending=1<<2,
        Favorite=1<<3,
    }
}
