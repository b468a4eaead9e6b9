/*
 * Shows a player loadout preset's inventory. The preset is read through an IYFieldInfo from the
 * object being edited. Every slot is cleared, and then each inventory entry's database item is
 * placed in the slot given by its stored Index. The first call waits 0.1 s and then runs again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands.scripts;

namespace ylands.gui
{
    public class YGUISlotGridEditorLoadoutInv : YGUISlotGrid
    {
        private PlayerLoadoutPreset m_LoadOut;

        public void Populate(object m_GLObject, IYFieldInfo fieldInfo)
        {
            m_LoadOut = (PlayerLoadoutPreset)fieldInfo.GetValue(m_GLObject);
            PopulatingGrid = true;
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                StartCoroutine(PopulateDelayed(m_GLObject, fieldInfo));
                return;
            }

            // Clearing every slot first means slots that no entry names stay empty.
            for (int i = 0; i < Slots.Count; ++i)
            {
                EmptySlot(i);
            }

            foreach (var inv in m_LoadOut.Inventory)
            {
                var originalItem = g.DB.GetItemVariantInstance(inv.Item);
                if (originalItem != null)
                {
                    // The entry's Index is used directly as the slot index, so it must lie within
                    // the grid. The database instance is assigned as is, without a catalog copy.
                    m_Slots[inv.Index].Content.AssignStandardItem(originalItem);
                }
            }


            PopulatingGrid = false;
        }
        IEnumerator PopulateDelayed(object m_GLObject, IYFieldInfo fieldInfo)
        {
            yield return global::YieldersUtil.WaitForSeconds(0.1f);
            Populate(m_GLObject, fieldInfo);

            yield break;
        }

        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentEditorLoadoutInventory)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        private void PopulateSlot(int slotIdx, Item _item, bool isDisabled = false)
        {
            ((YGUISlotContentEditorLoadoutInventory)Slots[slotIdx].Content).SetContent(_item);
        }

    }
}
