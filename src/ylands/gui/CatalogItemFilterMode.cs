/*
 * ALL is zero and so the default filter mode.
 */
namespace ylands.gui
{
    /// <summary>
    /// CatalogItemFilterMode
    /// </summary>
    public enum CatalogItemFilterMode
    {
        ALL, ITEMS, OBJECTS
    }
}
