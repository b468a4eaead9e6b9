/*
 * Edits a Vector3 field with three text inputs, one per component, and writes it back only when
 * all three parse. A button fills the inputs from the editor's clipboard position or rotation,
 * chosen by the field's Vector3TypeAttribute. The button is dimmed and disabled when the matching
 * clipboard value is not valid.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIGLPanelElementVector3 : YGUIGLPanelElement
    {
        public InputField m_InputField2;
        public InputField m_InputField3;

        public Button m_CopyFromClipBoard;
        public CanvasGroup m_CopyFromClipBoardCG;

        public YGUIGLPanelElementVector3() { }

        public override void InitElement(IYFieldInfo fieldInfo, object eglo, string name)
        {
            base.InitElement(fieldInfo, eglo, name);

            Vector3 vec = (Vector3)FieldInfo.GetValue(ParentObject);
            m_InputField.text = vec.x.ToString("F8");
            m_InputField2.text = vec.y.ToString("F8");
            m_InputField3.text = vec.z.ToString("F8");

            bool enableButton = false;
            // Position fields enable the button only when the clipboard position is valid, and
            // rotation fields only when the clipboard rotation is valid.
            if ((fieldInfo.Info.GetAttribute<Vector3TypeAttribute>().Type == Vector3Type.Position && g.Editor.IsClipboardPosValid) ||
                 fieldInfo.Info.GetAttribute<Vector3TypeAttribute>().Type == Vector3Type.Rotation && g.Editor.IsClipboardRotValid)
            {
                enableButton = true;
            }

            // A disabled button stays visible at quarter opacity.
            m_CopyFromClipBoardCG.alpha = enableButton ? 1.0f : 0.25f;
            m_CopyFromClipBoard.interactable = enableButton;
        }

        public void OnCopyValueFromClipboard()
        {
            Vector3 newVector;
            if (FieldInfo.Info.GetAttribute<Vector3TypeAttribute>().Type == Vector3Type.Position && g.Editor.IsClipboardPosValid)
            {
                newVector = g.Editor.ClipboardPos;
            }
            else if (FieldInfo.Info.GetAttribute<Vector3TypeAttribute>().Type == Vector3Type.Rotation && g.Editor.IsClipboardRotValid)
            {
                newVector = g.Editor.ClipboardRot;
            }
            else { return; }   // is catched in buttons interactable attribute

            // The inputs are filled first and then parsed back, so the clipboard value reaches the
            // field through the same path as typed input.
            m_InputField.text = newVector.x.ToString();
            m_InputField2.text = newVector.y.ToString();
            m_InputField3.text = newVector.z.ToString();
            OnElementValueChanged();
        }

        public void OnElementValueChanged()
        {
            float x = 0;
            float y = 0;
            float z = 0;
            bool result = true;

            // Every component is parsed even after a failure, and a single bad input blocks the
            // whole write; for example, "1", "x", "3" changes nothing.
            if (!float.TryParse(m_InputField.text, out x)) { result = false; }
            if (!float.TryParse(m_InputField2.text, out y)) { result = false; }
            if (!float.TryParse(m_InputField3.text, out z)) { result = false; }

            if (result)
            {
                FieldInfo.SetValue(ParentObject, new Vector3(x, y, z));
                ValueChanged = true;
            }
        }
	}
}
