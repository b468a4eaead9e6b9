/*
 * Shows an object field's current value as text, or a "none" label when it is null. On click, it
 * asks the parent panel to open its object selection area for this field and its owner.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
    public class YGUIGLPanelElementObjList : YGUIGLPanelElement 
	{
        public Text m_Text;

        public YGUIGLPanelElementObjList() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            if (FieldInfo.GetValue(ParentObject) == null)
                m_Text.text = LanguageManager.Instance.GetTextValue("gameLogicPanel.objectListEntry.none");
            else
                m_Text.text = FieldInfo.GetValue(ParentObject).ToString();
        }

        public void OnElementValueChanged()
        {
        }

        public void OnElementClicked ()
        {
            _parentPanel.EnableObjectSelectionArea(true, FieldInfo ,ParentObject);
        }
    }
}
