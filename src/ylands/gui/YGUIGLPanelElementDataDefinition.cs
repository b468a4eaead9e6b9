/*
 * Shows a dropdown of the database definitions that match a field's type and writes the chosen
 * definition back to that field through reflection. InitElement first builds the sorted option
 * list, then SetDropDownValues fills the dropdown and selects the option that matches the field's
 * current value. That order matters because the selection step indexes into the list.
 * OnElementValueChanged maps the dropdown index back into the same list, so the list and the
 * dropdown options must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
    public class YGUIGLPanelElementDataDefinition : YGUIGLPanelElement
    {
        /// <summary>
        /// Pairs each definition with its translated display name. Entry k is dropdown option k,
        /// and a null definition stands for the "none" choice.
        /// </summary>
        private Tuple<IDataDefinition, string>[] m_DataDefinitionsList = null;

        public YGUIGLPanelElementDataDefinition() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eobject, string name)
        {
            base.InitElement(fieldInfo, eobject, name);

            CreateEnumStringList();
            SetDropDownValues(false);
        }

        public void OnElementValueChanged()
        {
            FieldInfo.SetValue(ParentObject, m_DataDefinitionsList[m_DropDown.value].first);

            ValueChanged = true;
            m_DropDown.Hide();
        }

        private void CreateEnumStringList()
        {
            List<IDataDefinition> list = g.DB.GetDefinitionsOfType(FieldInfo.FieldType);
            DataDefinitionFilter filter = FieldInfo.Info.GetAttribute<DataDefinitionFilter>();
            if (filter != null)
            {
                // The filter names a method on the field's declaring type. That method is called
                // on ParentObject with the candidate list and must return a List<IDataDefinition>.
                MethodInfo refMetInfo = FieldInfo.Info.DeclaringType.GetMethod(filter.FilterName);
                list = (List<IDataDefinition>)refMetInfo.Invoke(ParentObject, new object[1] { list });
            }

            int length = list.Count;
            bool isNullAllowed = FieldInfo.Info.GetAttribute<NullReferenceAllowedAttribute>() != null;

            // One extra slot is reserved for the null entry; for example, 3 definitions give 4
            // options.
            if (isNullAllowed) length++;

            m_DataDefinitionsList = new Tuple<IDataDefinition, string>[length];

            int c = 0;
            if (isNullAllowed) { m_DataDefinitionsList[c] = new Tuple<IDataDefinition, string>(null, LanguageManager.Instance.GetTextValue("gameLogicPanel.entryType.none")); c++; }

            for (int k = 0; k < list.Count; k++)
            {
                m_DataDefinitionsList[c] = new Tuple<IDataDefinition, string>(list[k], list[k].GetNameTr()); c++;
            }

            // Sorting by display name keeps the "none" entry first.
            Array.Sort(m_DataDefinitionsList, (x, y) => x.first == null ? (y.first == null ? 0 : -1) : (y.first == null ? 1 : x.second.CompareTo(y.second)));
        }

        private void SetDropDownValues(bool useStoreInitialValue = false)
        {
            IDataDefinition dataDef = (IDataDefinition)FieldInfo.GetValue(ParentObject);
            bool found = false;

            m_DropDown.options.Clear();

            for (int k = 0; k < m_DataDefinitionsList.Length; k++)
            {
                m_DropDown.options.Add(new Dropdown.OptionData(m_DataDefinitionsList[k].second));

                // Definitions match by GetID rather than by reference. A null field value matches
                // only the null entry.
                if ((m_DataDefinitionsList[k].first != null && dataDef != null && m_DataDefinitionsList[k].first.GetID() == dataDef.GetID()) || (m_DataDefinitionsList[k].first == null && dataDef == null))
                {
                    found = true;
                    m_DropDown.value = k;
                    m_DropDown.captionText.text = m_DataDefinitionsList[k].second;
                }
            }

            // With no match, option 0 is selected and written back to the field. A value missing
            // from the list is then replaced by "none" or, when null is not allowed, by the first
            // name.
            if (!found)
            {
                m_DropDown.value = 0;
                m_DropDown.captionText.text = m_DataDefinitionsList[0].second;
                OnElementValueChanged();
            }
        }
    }
}
