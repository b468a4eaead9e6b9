/*
 * Edits a Suid field through a text input. The text is parsed as an int and, when valid, cast to
 * uint and wrapped in a new Suid.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIGLPanelElementSUID : YGUIGLPanelElement 
	{
        public YGUIGLPanelElementSUID() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            string txt = FieldInfo.GetValue(ParentObject).ToString();
            m_InputField.text = txt;
        }

        public void OnElementValueChanged()
        {
            int value = 0;
            // Text that does not parse as an int changes nothing.
            if (int.TryParse(m_InputField.text, out value))
            {
                FieldInfo.SetValue(ParentObject, new Suid((uint) value));
                ValueChanged = true;
            }
        }
    }
}
