
/*
 * A slot grid whose PopulateGrid only logs an error. Its helpers set or clear load-out equip
 * content, and it offers a lookup of slot content by equipment type.
 */
namespace ylands.gui
{
    public class YGUISlotGridEquipLoadOut : YGUISlotGrid
    {
        //
        // Operations
        //
        public override void PopulateGrid()
        {
            UnityEngine.Debug.LogError("obsolete");
        }
        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentEquipLoadOut)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }
        private void PopulateSlot(int slotIdx, Item _item, bool isDisabled = false)
        {
            ((YGUISlotContentEquipLoadOut)Slots[slotIdx].Content).SetContent(_item);
            // The overlay is turned on exactly when isDisabled is true.
            Slots[slotIdx].OverlayEnabled = isDisabled;
        }

        /// <summary>
        /// A linear search that returns the first slot whose content type matches. If none matches,
        /// it logs an error and returns null.
        /// </summary>
        public YGUISlotContentEquip GetSlotConentForEqType(EquipmentSlot eqType)
        {
            YGUISlotContentEquip content;
            foreach (YGUISlot slot in Slots)
            {
                content = (YGUISlotContentEquip)slot.Content;
                if (content.EquipmentSlotType == eqType)
                {
                    return (YGUISlotContentEquip)slot.Content;
                }
            }
            UnityEngine.Debug.LogError("GetSlotConentForEqType: not found content of type " + eqType);
            return null;
        }
    }

}
