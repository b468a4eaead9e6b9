/*
 * Summarizes a player loadout field as two text blocks, one for inventory items and one for
 * equipped items. Each block names its items in a highlight color or shows an empty message.
 * InitElement reads the loadout from the field once and builds both texts. CopyFromCharacter hands
 * this element, the field and its owner to the editor's loadout panel and shows that panel.
 * OnElementValueChanged writes the held loadout object back to the field.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
    public class YGUIGLPanelElementLoadout : YGUIGLPanelElement
    {
        public Text m_InventoryContentText;
        public Text m_EquipContentText;
        
        /// <summary>
        /// Loadout read from the field in InitElement. Both refresh methods and
        /// OnElementValueChanged use it, so InitElement must run first.
        /// </summary>
        private PlayerLoadoutPreset m_LoadOut;

        public YGUIGLPanelElementLoadout() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);
            
            m_LoadOut = (PlayerLoadoutPreset)FieldInfo.GetValue(ParentObject);

            RefreshInventoryContentText();
            RefreshEquipmentContentText();
        }

        public void CopyFromCharacter()
        {
            g.EditorGUI.LoadoutPanel.Init(ParentObject, FieldInfo, this, _parentPanel);
            g.PanelManager.ShowPanel(g.EditorGUI.LoadoutPanel);
        }

        public void CopyToCharacter()
        {
        }
        
        private void RefreshInventoryContentText()
        {
            if (m_LoadOut.Inventory.Length == 0)
            {
                m_InventoryContentText.text = LangManager.GetTextValue("gameLogicPanel.playerRole.inventoryEmpty");
            }
            else
            {
                m_InventoryContentText.text = LangManager.GetTextValue("gameLogicPanel.playerRole.inventoryFilled");
                
                // All item names are wrapped in one rich-text color tag, each on its own indented
                // line.
                m_InventoryContentText.text += "<color=#FFC745>";
                foreach (PlayerLoadoutInventoryEntry entry in m_LoadOut.Inventory)
                {
                    m_InventoryContentText.text += "\n  " + g.DB.GetItem(entry.Item.PrototypeId).NameTr;
                }

                m_InventoryContentText.text += "</color>";
            }
        }

        private void RefreshEquipmentContentText()
        {
            int equipmentItemCount = 0;

            // Only entries with a valid prototype id count, so a loadout whose equipment slots are
            // all empty shows the empty message.
            foreach (EntityVariantId equipment in m_LoadOut.Equipment)
            {
                if (equipment.PrototypeId.IsValid) equipmentItemCount++;
            }

            if (equipmentItemCount == 0)
            {
                m_EquipContentText.text = LangManager.GetTextValue("gameLogicPanel.playerRole.equipmentEmpty");
            }
            else
            {
                m_EquipContentText.text = LangManager.GetTextValue("gameLogicPanel.playerRole.equipmentFilled");

                m_EquipContentText.text += "<color=#FFC745>";
                // Uses the same validity test as the count, so the listed items agree with it.
                foreach (EntityVariantId equipment in m_LoadOut.Equipment)
                {
                    if (equipment.PrototypeId.IsValid) {
                        m_EquipContentText.text += "\n  " + g.DB.GetItem(equipment.PrototypeId).NameTr;
                    }
                }

                m_EquipContentText.text += "</color>";
            }
        }

        public void OnElementValueChanged()
        {
            FieldInfo.SetValue(ParentObject, m_LoadOut);
        }

        private LanguageManager LangManager { get { return LanguageManager.Instance; } }
    }
}
