using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
    /// <summary>
    /// Dropdown that picks a concrete subclass for the field; choosing one replaces the field with
    /// a new instance built by that class's empty-argument constructor.
    /// </summary>
    public class YGUIGLPanelElementDynClass : YGUIGLPanelElement
    {
        private List<Tuple<Type, string>> m_Classes = new List<Tuple<Type, string>>();     // dynamic class variable is generic and can contain any class that is inherited from m_FieldInfo.FieldType
        private int m_DefaultClassID = 0;
        /// <summary>
        /// Zero means disabled; value-change events within half a second of enabling are ignored.
        /// </summary>
        private float m_TimeEnabled = 0;

        public YGUIGLPanelElementDynClass() { }

        private void OnEnable()
        {
            m_TimeEnabled = Time.realtimeSinceStartup;
        }

        private void OnDisable()
        {
            m_TimeEnabled = 0;
        }

        public override void InitElement(IYFieldInfo fieldInfo, object eobject, string name)
        {
            base.InitElement(fieldInfo, eobject, name);

            CreateEnumStringList();
            SetDropDownValues(false);
        }

        public void OnElementValueChanged()
        {
            // Also drops any change made while the element is disabled.
            if (m_TimeEnabled == 0 || Time.realtimeSinceStartup - m_TimeEnabled < 0.5f) { return; }     // dirty fix to workaround the forced value-changed event when instantiating a prefab

            ConstructorInfo info = m_Classes[m_DropDown.value].first.GetEmptyArgumentConstructor();
            // Any settings held by the previous instance are lost, since a fresh object replaces
            // it.
            object value = info.Invoke(null);
            FieldInfo.SetValue(ParentObject, value);

            ValueChanged = true;

            // RefreshPanel runs only when the field lacks RefreshGUI.
            if (!FieldInfo.Info.HasAttribute<RefreshGUI>()) RefreshPanel();
        }

        public void ShowBcg(bool show)
        {
            transform.FindChild("Dropdown").GetComponent<Image>().enabled = show;
        }

        private void CreateEnumStringList()
        {
            // Reset first so repeated initialisation does not duplicate entries.
            m_DefaultClassID = 0;
            m_Classes.Clear();

            Vector3TypeAttribute variablevector3Type = FieldInfo.Info.GetAttribute<Vector3TypeAttribute>();
            bool providesTarget = FieldInfo.Info.HasAttribute<HaveTargetAttribute>();

            //add all types that match to the required vector3type
            Assembly[] asss = AppDomain.CurrentDomain.GetAssemblies();
            // Scans every type in every loaded assembly, so this cost grows with the number of
            // loaded types.
            foreach (Assembly ass in asss)
            {
                foreach (Type type in ass.GetLoadableTypes())
                {
                    if (!type.IsAbstract && FieldInfo.FieldType.IsAssignableFrom(type) && TestType(type, variablevector3Type, providesTarget))
                    {
                        m_Classes.Add(new Tuple<Type, string>(type, this.GetClassName(type)));
                    }
                }
            }

            // Sorting happens before the default lookup so m_DefaultClassID indexes the sorted
            // list.
            m_Classes.Sort((x, y) => x.second.CompareTo(y.second));

            for (int i = 0; i < m_Classes.Count; i++)
            {
                // If several classes carry DefaultClassAttribute, the last in sorted order wins.
                if (m_Classes[i].first.GetAttribute<DefaultClassAttribute>() != null) { m_DefaultClassID = i; }
            }
        }

        /// <summary>
        /// A type is rejected when both it and the field have a Vector3TypeAttribute with different
        /// types, or when it has HaveTargetAttribute but the field does not allow targets. Types
        /// without the attribute always pass the vector test.
        /// </summary>
        private bool TestType(Type type, Vector3TypeAttribute variableVector3Type, bool providesTarget)
        {
            //test for vector3type
            if (variableVector3Type != null)
            {
                Vector3TypeAttribute vector3Type = type.GetAttribute<Vector3TypeAttribute>();
                if (vector3Type != null && variableVector3Type.Type != vector3Type.Type) { return false; }
            }

            //test for having targets
            if (!providesTarget && type.GetAttribute<HaveTargetAttribute>() != null) { return false; }

            return true;
        }

        private string GetClassName(Type type)
        {
            return g.LangManager.GetScriptClassName(type);
        }

        /// <summary>
        /// Strips an "Edit" prefix and an "Action" suffix, e.g. "EditMoveAction" becomes the
        /// beautified, upper-cased form of "Move".
        /// </summary>
        private string GetClassName(string name)
        {
            //remove prefixes
            if (name.StartsWith("Edit")) { name = name.Remove(0, 4); }

            //remove suffixes
            if (name.EndsWith("Action")) { name = name.Remove(name.Length - 6); }

            return CTools.BeautifyFieldName(name).ToUpper();
        }

        /// <summary>
        /// Moves this dropdown under the parent element's "Header" child; does nothing if there is
        /// no header.
        /// </summary>
        public void RepositionDropDown(YGUIGLPanelElement parentElement, int fieldLength = 0)
        {
            Transform refHeader = parentElement.transform.FindChild("Header");
            if (refHeader) {
                Transform refTransform = this.transform;
                refTransform.SetParent(refHeader);
                refTransform.SetAsLastSibling();
                refTransform.localScale = Vector3.one;
                // A zero fieldLength shifts the dropdown down by 10 units.
                refTransform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, (fieldLength > 0 ? 0 : -10), 0); // in case of morbasics, so dropdown button is aligned to header color
            }
        }

        private void SetDropDownValues(bool useStoreInitialValue = false)
        {
            bool found = false;

            m_DropDown.options.Clear();

            for (int i = 0; i < m_Classes.Count; i++)
            {
                bool focusedItem = false;

                m_DropDown.options.Add(new Dropdown.OptionData(m_Classes[i].second));

                // Matching is by translated display name, so two classes with the same name both
                // match and the later one is shown.
                if (m_Classes[i].second.Equals(GetClassName(FieldInfo.GetValue(ParentObject).GetType())))    // check if current dyn class value is in list
                {
                    focusedItem = true;
                    found = true;
                }

                if (focusedItem)
                {
                    // Assigning the value only when it differs avoids a redundant value-changed
                    // callback.
                    if (i != m_DropDown.value) { m_DropDown.value = i; }    // sets the dropdown and triggers OnElementValueChanged()
                    m_DropDown.captionText.text = m_Classes[i].second;      // forced to set caption again and no OnElementValueChanged() was called (for unity 4.5 delete this line) -> auto select item for ChangeValue Action if value does not change for dropdown
                }
            }

            // No match selects the default class; an empty class list makes this index throw.
            if (!found)
            {
                m_DropDown.value = m_DefaultClassID;    // sets the dropdown and triggers OnElementValueChanged()
                m_DropDown.captionText.text = m_Classes[m_DefaultClassID].second; //forced to set caption again and no OnElementValueChanged() was called (for unity 4.5 delete this line)
            }
        }
    }
}
