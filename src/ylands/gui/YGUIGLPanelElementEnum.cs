/*
 * Shows a dropdown of an enum field's entries that carry ScriptAttribute, labeled with translated
 * names, and writes the chosen enum value back to the field. InitElement builds the list sorted by
 * label, then SetDropDownValues fills the dropdown and selects the entry equal to the current
 * value.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
    public class YGUIGLPanelElementEnum : YGUIGLPanelElement
    {
        /// <summary>
        /// Pairs each boxed enum value with its label; index k is dropdown option k.
        /// </summary>
        private Tuple<object, string>[] m_EnumList = null;

        public YGUIGLPanelElementEnum() { }

        public override void InitElement(IYFieldInfo fieldInfo, object parentObject, string name)
        {
            base.InitElement(fieldInfo, parentObject, name);

            CreateEnumStringList();
            SetDropDownValues();
        }

        public void OnElementValueChanged()
        {
            // we expect DropDown to have exactly one element per enum entry
            FieldInfo.SetValue(ParentObject, m_EnumList[m_DropDown.value].first);

            ValueChanged = true;
        }

        private void CreateEnumStringList()
        {
            FieldInfo[] infos = FieldInfo.FieldType.GetFields();    // get all possible enum entries         

            // number of possible enum entries
            int length = 0;
            // Counting must skip exactly the same fields as the filling loop below. Both loops
            // start at index 1 and test the same attribute, or the array would end up too short or
            // with null slots.
            for (int k = 1; k < infos.Length; k++)
            {
                ScriptAttribute attr = infos[k].GetAttribute<ScriptAttribute>();
                if (attr != null)
                    length++;
            }

            // create new lists
            m_EnumList = new Tuple<object, string>[length];

            int c = 0;
            for (int k = 1; k < infos.Length; k++)
            {
                ScriptAttribute attr = infos[k].GetAttribute<ScriptAttribute>();
                if (attr == null)
                    continue; // if attribute is not found we skip that entry!

                bool managed;
                string tr = g.LangManager.GetScriptTr(ScriptUtil.GetTranslatableEnumStringID(infos[k], ScriptUtil.StringType.Name), out managed);
                // Without a managed translation, the label falls back to "_" plus the attribute
                // name in upper case.
                if (!managed && attr != null)
                    tr = "_" + attr.Name.ToUpper();

                m_EnumList[c++] = new Tuple<object, string>(infos[k].GetValue(null), tr);
            }

            // Sorting by label makes the dropdown order alphabetical rather than declaration
            // order.
            Array.Sort(m_EnumList, (x, y) => x.second.CompareTo(y.second) );
        }

        private void SetDropDownValues()
        {
            object enumObject = FieldInfo.GetValue(ParentObject);

            m_DropDown.options.Clear();

            for (int k = 0; k < m_EnumList.Length; k++)
            {
                m_DropDown.options.Add(new Dropdown.OptionData(m_EnumList[k].second));

                // Values are compared by their ToString text. If no entry matches, the dropdown
                // keeps its previous selection.
                if (m_EnumList[k].first.ToString() == enumObject.ToString())
                {
                    m_DropDown.value = k;
                    m_DropDown.captionText.text = m_EnumList[k].second;
                }
            }
        }
    }
}
