using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using ylands;


namespace ylands.gui
{
	/// <summary>
	/// Text prompt panel. Submitting never calls the callback directly: the text is first shown in
	/// the shared confirmation panel, and only its confirm action runs the callback.
	/// </summary>
	public class CGUITextInput : CGUIPanel
	{
		public InputField m_InputField;
		public GameObject m_QuestionLine;
		public Text m_QuestionText;
		public GameObject m_Bcg;
	
		private bool m_Active;
		
		private string m_HeaderText;
		private string m_OpeningText;
		
		private bool m_AllowEmptyStrings;
		
		private bool m_ShowAgainOnCancel;
		private Action<string> m_OnSubmit;
		private Action m_OnCancel;
		
		public bool IsActive => m_Active;


		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			if (open)
			{
				Show();
				// Subscribed only while open. The matching removal on close stops a hidden panel
				// from re-activating its field when the controller type changes.
				CControls.OnControllerTypeChanged += HandleControllerTypeChange;
			}
			else
			{
				CControls.OnControllerTypeChanged -= HandleControllerTypeChange;
				Hide();
			}
		}

		public void Init(Action<string> submitcb, string basetext = "", string header = "", string openingText = "", Action cancelCB = null, bool allowEmptyStrings = true, int maxLength = 150, bool showAgainOnCancel = true)
		{
			m_HeaderText = header;
			m_OpeningText = openingText;
			
			m_ShowAgainOnCancel = showAgainOnCancel;

			m_OnSubmit = submitcb;
			m_OnCancel = cancelCB;

			m_AllowEmptyStrings = allowEmptyStrings;

			m_InputField.text = basetext;
			m_InputField.characterLimit = maxLength;
		}
	
		public void ShowLast()
		{
			Show();
	    }
	
		public void Show()
		{
			gameObject.SetActive(true);
			m_InputField.gameObject.SetActive(true);
			
			m_Active = true;
			m_InputField.ActivateInputField();
	    
			// The question line shows if either the header or the opening text is set. A header
			// "Name" with opening "Enter" gives "Name: Enter"; with no header, only the opening
			// text is shown.
			m_QuestionLine.SetActive(!string.IsNullOrEmpty(m_HeaderText) || !string.IsNullOrEmpty(m_OpeningText));
			var actText = string.Empty;
			if (!string.IsNullOrEmpty(m_HeaderText))
			{
				actText += m_HeaderText + ": ";
			}

			actText += m_OpeningText;
			
	        m_QuestionText.text = actText;
	    }
		
		public override void OnFocusGained()
		{
			base.OnFocusGained();
			
			//on-screen keyboard submission
			if (g.GamepadActive && ReturnsFromOnScreenKeyboard)
			{
				OnSubmit();
			}
			else
			{
				m_InputField.ActivateInputField();
			}

			// Cleared on every focus gain so a later ordinary refocus does not submit again.
			ReturnsFromOnScreenKeyboard = false;
		}
	
		public void Hide()
		{
			m_Active = false;
			m_InputField.DeactivateInputField();
			m_InputField.gameObject.SetActive(false);
			m_QuestionLine.SetActive(false);
		}
	
		// Called from the Confirm button
		public void  OnSubmit()
		{
			if(g.PanelManager.Current != this)
			{
				//[NETWORK] Enter can close the dialog when entering multiplayer. That seems to be caused
				//from unknown log messages from Unity or Photon and hence the input gets submited on-behalf
				//by the [ENTER] from the button as a first input after the chat gets up. This check
				//verifies that this function can get called only from this input popup and not from
				//the own button (submitButton - see the call).
				return;
			}

			//if the input was activated by a user pressing the enter key to send a text message
			//we need to ignore it, otherwise the message would be submitted prematurely
			if (CSingleton<CControls>.Instance.CurrentControllerActiveTime < .25f)
			{
				return;
			}
			
			CGUIPanel.PlayerInitedOnSubmit = false;
			// Submission waits a frame in a coroutine so that an Escape held at the same time can
			// still turn it into a cancel.
			StartCoroutine(OnSubmitDelayed());
		}

		private IEnumerator OnSubmitDelayed()
		{
			yield return null;

			if (CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.KEYBOARD && Input.GetKey(KeyCode.Escape))
			{
				OnCancel();
				yield break;
			}
			
			// In case of sharing pic, do not submit if the string is empty
			if(m_AllowEmptyStrings || !StringUtil.IsNullOrWhitespaces(m_InputField.text))
			{
				// The entered text is quoted below the localized confirmation question.
				string confirmationText = LanguageManager.Instance.GetTextValue("general.textInputConfirmation") + "\n\n\"" + m_InputField.text + "\"";
				CSingleton<YGUICanvas>.Instance.ConfirmationPanel.Init(
					confirmationText,
					() => DoSubmit(),
					() => OnCancel());
				g.PanelManager.ShowPanel(CSingleton<YGUICanvas>.Instance.ConfirmationPanel);
			}
			else
			{
				CSingleton<YGUIWarnings>.Instance.ShowMessage(ylands.g.LangManager.GetTextValue("general.message.emptyStringNotAllowed"));
				// Refocus after the warning so the user can keep typing without clicking.
				m_InputField.ActivateInputField();
			}
		}
		
		/// <summary>
		/// Cancel tries three things in order: show the prompt again, then the caller's cancel
		/// callback, then go back one panel.
		/// </summary>
		private void OnCancel()
		{
			if (m_ShowAgainOnCancel)
			{
				ShowLast();
			}
			else if (m_OnCancel != null)
			{
				m_OnCancel();
			}
			else
			{
				g.PanelManager.GoBackInPanelSuccession();
			}
		}
		
		private void DoSubmit()
		{
			//respond to action
			if (m_OnSubmit != null)
			{
				m_OnSubmit(m_InputField.text);
			}
			
			CController.SkipEnterChat = 1;
			CSingleton<YGUIPanelManager>.Instance.GoBackInPanelSuccession();
		}

		//this is called from the input field
		public void  OnChange()
		{
		}
		
		void HandleControllerTypeChange()
		{
			// Switching to a gamepad refocuses the field, but only if it is not already focused.
			if (CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD && !m_InputField.isFocused)
			{
				m_InputField.ActivateInputField();
			}
		}
	}
}
