/*
 * Edits a uint field through a text input, parsing the text as an int before casting it.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIGLPanelElementUInt : YGUIGLPanelElement 
	{
		public YGUIGLPanelElementUInt() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            string txt = FieldInfo.GetValue(ParentObject).ToString();
            m_InputField.text = txt;
        }

        public void OnElementValueChanged()
        {
            int value = 0;
            // Negative or unparseable text is ignored, so accepted values run from 0 to
            // int.MaxValue before the cast.
            if (int.TryParse(m_InputField.text, out value) && value >= 0)
            {
                FieldInfo.SetValue(ParentObject, (uint)value);
                ValueChanged = true;
            }
        }
    }
}
