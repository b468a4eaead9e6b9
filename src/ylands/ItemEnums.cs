using System;

namespace ylands
{
    public enum ItemProperties {
        /// <summary>
        /// _BEGIN, _END and _COUNT frame the range of properties; place new entries before _END so
        /// the count stays right.
        /// </summary>
        _BEGIN = 0,

        /// <summary>
        /// Item flags, see <see cref="ItemFlags"/>.
        ///
        /// Read-only, set by register only.
        /// </summary>
        FLAGS = _BEGIN,

        _END,
        _COUNT=_END-_BEGIN
    }

    /// <summary>
    /// Item flags.
    /// </summary>
    [FlagsAttribute]
    public enum ItemFlags
    {
        /// <summary>
        /// Each flag occupies its own bit, so flags can be combined with bitwise OR.
        /// </summary>
        None = 0,
        MutableCatalogInstance = 1 << 0,
        CanPickup = 1 << 1,
        RejectsInWorldStacking = 1 << 2,
        ImmutableCatalogReference = 1 << 3,

        /// <summary>
        /// Covers both catalogue flags; test (flags &amp; Mask_CatalogObject) != 0 to find any
        /// catalogue object.
        /// </summary>
        Mask_CatalogObject = MutableCatalogInstance | ImmutableCatalogReference
    }

    /// <summary>
    /// Various behaviours for item to be pickup from catalog.
    /// </summary>
    public enum ItemCatalogHotbarInteraction
    {
        /// <summary>
        /// Default behaviour in survive mode, when drag onto empty hot slot, create copy
        /// </summary>
        Default,

        /// <summary>
        /// Pick from catalog as cached mutable instance (for editor copy)
        /// </summary>
        CachedMutableInstance,

        /// <summary>
        /// Always create new copy, from catalog - do not put into hotslot.
        /// </summary>
        CreateRealInstance
    }

}
