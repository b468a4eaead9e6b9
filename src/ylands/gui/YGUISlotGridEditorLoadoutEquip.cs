/*
 * Shows a player loadout preset's equipment in six fixed equip slots. The preset is read through
 * an IYFieldInfo from the object being edited. Each equipment entry is resolved to a database item
 * variant, copied into a catalog instance, and routed to a slot by its prototype's EquipSlot. The
 * first call waits 0.1 s and then runs again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands.scripts;

namespace ylands.gui
{
    public class YGUISlotGridEditorLoadoutEquip : YGUISlotGrid
    {
        private PlayerLoadoutPreset m_LoadOut;

        public YGUISlotContentEquip m_EquipSlotHead;
        public YGUISlotContentEquip m_EquipSlotAccessory;
        public YGUISlotContentEquip m_EquipSlotBody;
        public YGUISlotContentEquip m_EquipSlotLegs;
        public YGUISlotContentEquip m_EquipSlotFeets;
        public YGUISlotContentEquip m_EquipSlotBack;

        public void Populate(object m_GLObject, IYFieldInfo fieldInfo)
        {
            // The preset is read before the first-call check, so every call refreshes m_LoadOut,
            // including the one that only schedules the delayed pass.
            m_LoadOut = (PlayerLoadoutPreset)fieldInfo.GetValue(m_GLObject);
            PopulatingGrid = true;
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                // The delayed pass receives the same object and field and reads the value again
                // when it runs.
                StartCoroutine(PopulateDelayed(m_GLObject, fieldInfo));
                return;
            }

            // All six slots are cleared first, so a slot with no matching entry ends up empty.
            m_EquipSlotAccessory.SetContent(null);
            m_EquipSlotBack.SetContent(null);
            m_EquipSlotBody.SetContent(null);
            m_EquipSlotFeets.SetContent(null);
            m_EquipSlotHead.SetContent(null);
            m_EquipSlotLegs.SetContent(null);

            for (int i = 0; i < m_LoadOut.Equipment.Length; ++i)
            {
                var equippedItem = m_LoadOut.Equipment[i];
                // Entries the database cannot resolve are skipped.
                var originalItem = g.DB.GetItemVariantInstance(equippedItem);
                if (originalItem != null)
                {
                    var item = global::ItemUtils.CreateCatalogItemInstance(originalItem);
                    YGUISlotContentEquip dst = null;
                    // An EquipSlot outside these six leaves dst null, and the item is not shown.
                    switch (item.Prototype.EquipSlot)
                    {
                        case EquipmentSlot.ACCESSORY: dst = m_EquipSlotAccessory; break;
                        case EquipmentSlot.BACK: dst = m_EquipSlotBack; break;
                        case EquipmentSlot.BODY: dst = m_EquipSlotBody; break;
                        case EquipmentSlot.FEET: dst = m_EquipSlotFeets; break;
                        case EquipmentSlot.HEAD: dst = m_EquipSlotHead; break;
                        case EquipmentSlot.LEGS: dst = m_EquipSlotLegs; break;
                    }
                    if (dst != null)
                    {
                        dst.AssignStandardItem(item);
                    }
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
            ((YGUISlotContentInventory)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        private void PopulateSlot(int slotIdx, Item _item, bool isDisabled = false)
        {
            ((YGUISlotContentInventory)Slots[slotIdx].Content).SetContent(_item);
        }

    }
}
