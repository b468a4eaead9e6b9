/*
 * Mirrors the player's equipped items into slots whose content records an EquipmentSlotType.
 * Player changes are handled from Start until destroy. Equipment changes and recolours are handled
 * only while the grid is enabled. A full refresh walks the EquipmentSlot values 1 to 6, and single
 * updates find the slot content whose type matches. Highlighting toggles the drag-over effect on
 * one of six serialized slot references after clearing all six.
 */
using UnityEngine;

namespace ylands.gui
{
    public class YGUISlotGridEquip : YGUISlotGrid
    {
        //
        // Members
        //
        public YGUISlot m_HeadSlot;
        public YGUISlot m_BodySlot;
        public YGUISlot m_LegsSlot;
        public YGUISlot m_FeetSlot;
        public YGUISlot m_BackSlot;
        public YGUISlot m_AccessorySlot;

        //
        // Operations
        //
        private void RestoreEquip()
        {
        }

        void Start()
        {
            // Subscribed in Start and OnDestroy rather than on enable, so player changes are
            // handled even while the grid is disabled.
            LocalCallbacks.OnPlayerChange += HandlePlayerChange;

            PopulateGrid();
        }

        void OnDestroy()
        {
            LocalCallbacks.OnPlayerChange -= HandlePlayerChange;
        }

        void HandlePlayerChange(Player oldPlayer, Player newPlayer)
        {
            PopulateGrid();
        }

        void OnEnable()
        {
            // Filling each slot directly from the player on enable picks up any changes made while
            // disabled. The event subscriptions follow only after that.
            PopulatingGrid = true;
            if (ylands.g.Player != null)
            {
                foreach (var slot in Slots)
                {
                    YGUISlotContentEquip content = (YGUISlotContentEquip)slot.Content;
                    content.SetContent(ylands.g.Player.GetEquippedItem(content.EquipmentSlotType));
                }
            }
            PopulatingGrid = false;
            LocalOnly<WuEquipmentChange>.Subscriptions += HandleEquipChange;
            LocalCallbacks.OnPlayerItemColorChange += HandleRecolor;
        }

        void OnDisable()
        {
            LocalOnly<WuEquipmentChange>.Subscriptions -= HandleEquipChange;
            LocalCallbacks.OnPlayerItemColorChange -= HandleRecolor;
        }

        void HandleEquipChange(WuEquipmentChange wec)
        {
            UpdateEquipmentSlot(wec.Slot);
        }

        void HandleRecolor(Item item)
        {
            // Checks every EquipmentSlot value from 0 to 6 and refreshes only the slots that hold
            // the recoloured item.
            for (int i = 0; i < 7; ++i)
            {
                if (item == g.Player.GetEquippedItem((EquipmentSlot)i))
                {
                    UpdateEquipmentSlot((EquipmentSlot)i);
                }
            }
        }

        public override void PopulateGrid()
        {
            UnhighlightSlots();
            PopulatingGrid = true;
            if (ylands.g.Player != null)
            {
                // Covers values 1 through 6; value 0 is not refreshed here.
                for (int i = 1; i < 7; ++i)
                {
                    EquipmentSlot slotType = (EquipmentSlot)i;
                    UpdateEquipmentSlot(slotType);
                }
            }
            PopulatingGrid = false;
        }
        private void UpdateEquipmentSlot(EquipmentSlot slot)
        {
            YGUISlotContentEquip content = GetSlotConentForEqType(slot);
            // Null when no slot has that type; the lookup has already logged an error.
            if (content != null)
            {
                content.SetContent(g.Player.GetEquippedItem(slot));
            }
        }

        public YGUISlotContentEquip GetSlotConentForEqType(EquipmentSlot eqType)
        {
            foreach (var slot in Slots)
            {
                YGUISlotContentEquip content = (YGUISlotContentEquip)slot.Content;
                // The cast requires every slot to hold equip content. The first slot with a
                // matching type is returned.
                if (content.EquipmentSlotType == eqType)
                {
                    return (YGUISlotContentEquip)slot.Content;
                }
            }

            Debug.LogError("GetSlotConentForEqType: not found content of type " + eqType);
            return null;
        }

        public void HighlightSlot(EquipmentSlot _slot)
        {
            UnhighlightSlots();
            YGUISlot slotToHighlight = m_AccessorySlot;
            // Any value other than the six returns right after the highlights are cleared, so
            // nothing stays highlighted.
            switch (_slot)
            {
                case EquipmentSlot.ACCESSORY: slotToHighlight = m_AccessorySlot; break;
                case EquipmentSlot.HEAD: slotToHighlight = m_HeadSlot; break;
                case EquipmentSlot.BACK: slotToHighlight = m_BackSlot; break;
                case EquipmentSlot.BODY: slotToHighlight = m_BodySlot; break;
                case EquipmentSlot.FEET: slotToHighlight = m_FeetSlot; break;
                case EquipmentSlot.LEGS: slotToHighlight = m_LegsSlot; break;
                default: return;
            }

            if (slotToHighlight != null)
            {
                slotToHighlight.ToggleDragOverEffect(true);
            }
        }

        public void UnhighlightSlots()
        {
            // All six slot references must be assigned, because each is used without a null check.
            m_HeadSlot.ToggleDragOverEffect(false);
            m_BodySlot.ToggleDragOverEffect(false);
            m_LegsSlot.ToggleDragOverEffect(false);
            m_FeetSlot.ToggleDragOverEffect(false);
            m_BackSlot.ToggleDragOverEffect(false);
            m_AccessorySlot.ToggleDragOverEffect(false);
        }
    }

}
