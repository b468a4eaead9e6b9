/*
 * Shows a question and runs one of two caller-supplied actions. Init stores the text and both
 * actions, and must run before the buttons are used. OnOK or OnCancel first steps the panel
 * manager back in the panel succession, then invokes the matching action.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ylands.gui
{
    public class CGUIPanelGeneralConfirmation : CGUIPanel, InputSink
    {
        public Text m_Text;

        Action m_MethodOnOk;
        Action m_MethodOnCancel;

        CGUIPanel m_ParentPanel;

        public CGUIPanelGeneralConfirmation() { }

        public void Init(string question, Action methodOnOk, Action methodOnCancel)
        {
            this.m_Text.text = question;
            this.m_MethodOnOk = methodOnOk;
            this.m_MethodOnCancel = methodOnCancel;
            CGUIPanel.ReturnsFromOnScreenKeyboard = false; 
        }

        public void OnOK()
        {
            g.PanelManager.GoBackInPanelSuccession();
            // The action is invoked without a null check, so a null passed to Init throws here,
            // after the panel has already been left.
            m_MethodOnOk();
        }

        public void OnCancel()
        {
            g.PanelManager.GoBackInPanelSuccession(); 
            m_MethodOnCancel();
        }

        #region InputSink implementation

        bool InputSink.HasCursor
        {
            get { return true; }
        }

        public bool ProcessInput(FrameInput input) { return false; }

        public void OnFocusChange(InputSinkFocusChange change) {}

        #endregion
    }
}
