/*
 * Defines the hotbar slot indices and removes the grid's layout group when the grid starts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUISlotGridHotbar : YGUISlotGrid
    {
        public enum EHotbarSlot
        {
            HAND = 0,
            // 0 is always for equipped tool
            INV1 = 1,
            INV2,
            INV3,
            INV4,
            INV5,
            INV6,
            INV7,
            INV8,
            INV9,
            /// <summary>
            /// This explicit 9 is the same value as INV9, so _COUNT is 10.
            /// </summary>
            RECENT_PICK = 9,

            _COUNT, // always last
        }

        //
        // Operations
        //
        void Start()
        {
            GridLayoutGroup gridLayout = GetComponent<GridLayoutGroup>();
            if (gridLayout != null)
            {
                // Once the layout group is destroyed, it no longer positions the slots.
                Destroy(gridLayout);
            }
        }
    }

}
