/*
 * Editor catalog categories as single-bit flags that combine with |.
 */
using System;

namespace ylands.gui
{
    [FlagsAttribute]
    public enum EditorCatalogCategoryFlags {
        GAME_LOGIC = 1<<0,
        STRUCTURES = 1<<2,
        BUILD_MATS = 1<<3,
        FURNITURE = 1<<4,
        TOOLS_WEAPONS = 1<<5,
        CLOTHES = 1<<6,
        FOOD = 1<<7,
        CREATURES = 1<<8,
        FLORA = 1<<9,
        PLANTS = 1<<10,
        MATS_RESOURCES = 1<<11,
        VEHICLES = 1<<12,
        MACHINES = 1 << 13,
        MISC = 1 << 14,
        /// <summary>
        /// ~0 sets every bit, so ALL matches any category, including bits no member uses, such as
        /// 1&lt;&lt;1.
        /// </summary>
        ALL = ~0
    }
}
