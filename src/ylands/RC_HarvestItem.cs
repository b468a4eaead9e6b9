/*
 * Result codes for harvesting an item; OK is zero, the default.
 */
using UnityEngine;

namespace ylands
{
    public enum RC_HarvestItem
    {
        OK, CANT_HARVEST, NOT_ENOUGH_INVENTORY_SPACE, INTERNAL_ERROR
    }
}
