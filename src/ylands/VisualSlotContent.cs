using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Contains info about one VS content.
    /// </summary>
    public struct VisualSlotContent
    {
        /// <summary>
        /// Prototype and adornments shown in one visual slot.
        /// </summary>
        public ItemPrototype Proto;
        public PrefabAdornments Adornments;
    }
}
