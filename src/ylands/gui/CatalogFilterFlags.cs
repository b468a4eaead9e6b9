/*
 * WithObjects joins animals, spawn chains and stand-alone entities; WithEverything adds items,
 * setting all four bits, value 15.
 */
namespace ylands.gui {
    public enum CatalogFilterFlags
    {
        None = 0,
        WithItems = 1 << 0,
        WithAnimals = 1 << 1,
        WithSpawnChains = 1 << 2,
        WithStandAloneEntities = 1 << 3,

        // Filters
        WithObjects = WithAnimals | WithSpawnChains | WithStandAloneEntities,
        WithEverything = WithObjects | WithItems
    }
}
