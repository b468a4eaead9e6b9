/*
 * Edits a string field through a text input. While the input has focus, it also shows a dropdown
 * listing the names of the scenario's edit logic objects of the field's type. Gaining focus
 * activates the dropdown, fills its options and opens it after a delay. Losing focus or picking an
 * entry hides it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIGLPanelElementString : YGUIGLPanelElement
    {
        /// <summary>
        /// Suggestion list, active only while the input field has focus.
        /// </summary>
        public Dropdown m_ListDropDown;

        public YGUIGLPanelElementString() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            string txt = FieldInfo.GetValue(ParentObject).ToString();
            m_InputField.text = txt;
        }

        public void OnElementValueChanged()
        {
            FieldInfo.SetValue(ParentObject, m_InputField.text);
            ValueChanged = true;
        }

        public void OnDropListValueChanged()
        {
            m_ListDropDown.gameObject.SetActive(false);
        }

        public void OnTextFieldActivated()
        {
        }

        public void OnTextFieldDeactivated()
        {
        }

        public void OnFocusGained()
        {
            m_ListDropDown.gameObject.SetActive(true);
            // Invoke calls ShowList by name after two seconds, so renaming ShowList breaks this
            // without a compile error.
            Invoke("ShowList", 2); // make short delay so autocompletion is finished!
            SetDropDownValues();
        }

        private void ShowList()
        {
            m_ListDropDown.Show();
        }

        public void OnFocusLost()
        {
            m_ListDropDown.gameObject.SetActive(false);
        }

        private void SetDropDownValues()
        {
            // The objects are collected into a list first so the options can be added by index.
            List<EditGameLogicObject> edits = new List<EditGameLogicObject>();
            foreach (EditGameLogicObject eglo in g.GameState.EditScenarioScripts.GetEditGameLogicObjects(FieldInfo.FieldType))
            {
                edits.Add(eglo);
            }

            m_ListDropDown.options.Clear();

            for (int i = 0; i < edits.Count; i++)
            {
                m_ListDropDown.options.Add(new Dropdown.OptionData(edits[i].name));
            }
        }
    }
}
