/*
 * Edits an int field through a text input and writes back only text that parses as an int.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIGLPanelElementInt : YGUIGLPanelElement 
	{
		public YGUIGLPanelElementInt() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            string txt = FieldInfo.GetValue(ParentObject).ToString();
            m_InputField.text = txt;
        }

        public void OnElementValueChanged()
        {
            int value = 0;
            // Unparseable or out-of-range text is ignored, so the field keeps its last valid
            // value.
            if (int.TryParse(m_InputField.text, out value))
            {
                FieldInfo.SetValue(ParentObject, value);
                ValueChanged = true;
            }
        }
    }
}
