/*
 * Edits a float field through a text input, showing it with eight decimals and writing back only
 * text that parses as a float.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIGLPanelElementFloat : YGUIGLPanelElement 
	{
		public YGUIGLPanelElementFloat() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            string txt = ((float) FieldInfo.GetValue(ParentObject)).ToString("F8");
            m_InputField.text = txt;
        }

        public void OnElementValueChanged()
        {
            float value = 0;
            // Text that fails to parse leaves both the field and ValueChanged untouched.
            if (float.TryParse(m_InputField.text, out value))
            {
                FieldInfo.SetValue(ParentObject, value);
                ValueChanged = true;
            }
        }
    }
}
