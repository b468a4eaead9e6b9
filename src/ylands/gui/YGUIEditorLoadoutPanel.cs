using System.Collections.Generic;
using ylands.scripts;

namespace ylands.gui
{
    /// <summary>
    /// The editor's panel for a player loadout field of a game logic object: inventory and
    /// equipment grids filled from the catalog. Each change is written to the field at once.
    /// </summary>
    public class YGUIEditorLoadoutPanel : CGUIPanel
    {
        public YGUISlotGridEditorLoadoutInv m_InventoryGrid;
        public YGUISlotGridEditorLoadoutEquip m_EquipmentGrid;

        object m_GLObject;
        IYFieldInfo m_FieldInfo;
        YGUIGLPanelElementLoadout m_Element;
        YGUIGameLogicObjPanel m_ParentPanel;

        public void Init(object glObject, IYFieldInfo fieldInfo, YGUIGLPanelElementLoadout element, YGUIGameLogicObjPanel parentPanel)
        {
            m_GLObject = glObject;
            m_FieldInfo = fieldInfo;
            m_Element = element;
            m_ParentPanel = parentPanel;

            Populate();
        }

        /// <summary>
        /// Puts the item into the inventory slot, replacing what the slot held; an empty id
        /// clears the slot.
        /// </summary>
        public void AddInventoryItem(EntityVariantId item, int slotIdx)
        {
            PlayerLoadoutPreset loadout = Loadout;

            var inventory = new List<PlayerLoadoutInventoryEntry>(loadout.Inventory);
            inventory.RemoveAll(entry => entry.Index == slotIdx);
            if (item.PrototypeId.IsValid)
            {
                inventory.Add(new PlayerLoadoutInventoryEntry(item, slotIdx));
            }
            loadout.Inventory = inventory.ToArray();

            Store(loadout);
        }

        /// <summary>
        /// Puts the item into the equipment slot, replacing what the slot held; an empty id
        /// clears the slot.
        /// </summary>
        public void AddEquipItem(EntityVariantId item, EquipmentSlot slot)
        {
            PlayerLoadoutPreset loadout = Loadout;

            var equipment = new List<EntityVariantId>(loadout.Equipment);
            equipment.RemoveAll(equipped =>
            {
                ItemPrototype proto = g.DB.GetItem(equipped.PrototypeId);
                return proto == null || proto.EquipSlot == slot;
            });
            if (item.PrototypeId.IsValid)
            {
                equipment.Add(item);
            }
            loadout.Equipment = equipment.ToArray();

            Store(loadout);
        }

        PlayerLoadoutPreset Loadout
        {
            get { return (PlayerLoadoutPreset)m_FieldInfo.GetValue(m_GLObject); }
        }

        void Store(PlayerLoadoutPreset loadout)
        {
            m_FieldInfo.SetValue(m_GLObject, loadout);
            // Marks the object changed and rebuilds its panel, so the element's summary shows
            // the new loadout.
            m_Element.ValueChanged = true;
            m_ParentPanel.RefreshPanel();

            Populate();
        }

        void Populate()
        {
            m_InventoryGrid.Populate(m_GLObject, m_FieldInfo);
            m_EquipmentGrid.Populate(m_GLObject, m_FieldInfo);
        }
    }
}
