/*
 * Edits a bool field with a toggle, writing the toggle's state back on change.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
    public class YGUIGLPanelElementToggle : YGUIGLPanelElement
    {
        /// <summary>
        /// Real time at which the element was last enabled; 0 while it is disabled.
        /// </summary>
        private float m_TimeEnabled = 0;

        public YGUIGLPanelElementToggle() { }


        private void OnEnable()
        {
            m_TimeEnabled = Time.realtimeSinceStartup;
        }

        private void OnDisable()
        {
            m_TimeEnabled = 0;
        }


        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            bool value = (bool)FieldInfo.GetValue(ParentObject);
            m_Toggle.isOn = value;
        }

        public void OnElementValueChanged()
        {
            // Changes while disabled or within half a second of enabling are ignored. For example,
            // if the element was enabled at 10.0s, an event at 10.3s is dropped and one at 10.6s
            // is applied.
            if (m_TimeEnabled == 0 || Time.realtimeSinceStartup - m_TimeEnabled < 0.5f) { return; }     // dirty fix to workaround the forced value-changed event when instantiating a prefab

            FieldInfo.SetValue(ParentObject, m_Toggle.isOn);
            ValueChanged = true;
        }
    }
}
