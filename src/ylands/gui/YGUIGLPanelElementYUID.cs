/*
 * Edits a Yuid field through a text input and shows the name of the world entity that id refers
 * to, colored as valid or invalid. Typed text is parsed as an int and written only when it gives a
 * different Yuid, which also refreshes the name label. A panel refresh waits until editing ends
 * and happens only for fields marked RefreshGUI. The pick button hands the field and its owner to
 * the parent panel's object picking.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIGLPanelElementYUID : YGUIGLPanelElement 
	{
        public Text m_ItemNameText;
        public Color m_ItemColorValid;
        public Color m_ItemColorInvalid;

        public YGUIGLPanelElementYUID() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            // set YUID and entity name text
            string txt = string.Empty;
            object value = FieldInfo.GetValue(ParentObject);
            Yuid newYuid = (Yuid) value;
            RefreshIDText(newYuid);
            txt = value.ToString();

            m_InputField.text = txt;
        }


        /// <summary>
        /// Refresh ID text based on new Yuid
        /// </summary>
        private void RefreshIDText(Yuid yuid)
        {
            // get entity of current yuid
            Entity entity = g.World.GetEntity(yuid);
            // Clearing the entity sends the local player's own id into the none-or-invalid branch
            // below.
            if (entity != null && entity.Uid == g.Player.Uid) { entity = null; }  // for 2.0: avoid the player being shown as result

            // set name text
            string itemName = string.Empty;
            if (entity != null)
            {
                itemName = entity.NameTr;
                m_ItemNameText.color = m_ItemColorValid;
            }
            else
            {
                // An id value of 0 reads as nothing selected; any other id that finds no entity
                // reads as invalid.
                if (yuid.Value == 0) { itemName = LanguageManager.Instance.GetTextValue("gameLogicPanel.noneSelected"); }
                else { itemName = LanguageManager.Instance.GetTextValue("gameLogicPanel.invalidID"); }
                m_ItemNameText.color = m_ItemColorInvalid;
            }
            m_ItemNameText.text = itemName;
        }

        public void OnElementValueChanged()
        {
            int value = 0;
            Yuid oldYuid = (Yuid)FieldInfo.GetValue(ParentObject);
            if (int.TryParse(m_InputField.text, out value))
            {
                Yuid newYuid = new Yuid((uint)value);
                // Equal ids skip the write, so re-entering the same id leaves the field, the label
                // and ValueChanged as they are.
                if (newYuid != oldYuid)
                {
                    FieldInfo.SetValue(ParentObject, newYuid);
                    RefreshIDText(newYuid);
                    ValueChanged = true;
                }
            }
        }

        public void OnEditEnd()
        {
            // Refresh GUI if variables has Attribute [RefreshGUI]
            if (FieldInfo.Info.HasAttribute<RefreshGUI>()) RefreshPanel();
        }


        public void OnObjectPickPressed ()
        {
			_parentPanel.OnObjectPickActivated(FieldInfo, ParentObject);
        }
    }
}
