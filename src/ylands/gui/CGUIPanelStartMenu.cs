using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ylands;
using ylands.gui;
using ylands.mp;
using ylands.persistence;

namespace ylands.gui
{
	/// <summary>
	/// GUI panel for the start menu.
	/// </summary>
	public class CGUIPanelStartMenu : CGUIPanel
	{
		/// <summary>
		/// The scene driver of the start scene.
		/// </summary>
		public CStarterScene m_SceneManager;
		/// <summary>
		/// The continue button.
		/// </summary>
		public Button m_ContinueButton;
		/// <summary>
		/// The logo object of the game.
		/// </summary>
		public GameObject m_LogoObject;
		/// <summary>
		/// The create button.
		/// </summary>
		public Button m_CreateButton;
		/// <summary>
		/// The continue information text.
		/// </summary>
		public Text m_ContinueInfoText;
		/// <summary>
		/// The left column buttons.
		/// </summary>
		public Button[] m_LeftColumnButtons;
		/// <summary>
		/// The recent ylands information box.
		/// </summary>
		public GameObject m_RecentYlandInfoBox;
		/// <summary>
		/// The text label for the current user name.
		/// </summary>
		public Text m_LoggedInUserName;
		/// <summary>
		/// The early access text.
		/// </summary>
		public Text m_EarlyAccessText;
		/// <summary>
		/// The YT tutorial button.
		/// </summary>
		public Button m_YTTutorialButton;
		/// <summary>
		/// The join button.
		/// </summary>
		public Button m_JoinButton;
		/// <summary>
		/// The continue game information text.
		/// </summary>
		public Text m_ContinueGameInfo;
		/// <summary>
		/// The texts of the left column buttons.
		/// </summary>
		public Text[] m_ButtonsTexts;
		/// <summary>
		/// The incubator panel GameObject.
		/// </summary>
		[Tooltip("Gameobject of the incubator panel (image with a clickable link)")]
		public GameObject m_IncubatorPanelGO;

		/// <summary>
		/// If we should show the continue button or not.
		/// This value is false by default but it's assigned a value from the
		/// <c>RecentPlayData.GetLastPlayedGameData()</c> method.
		/// </summary>
		private bool m_ShowContinueButton;

		public Button m_BuildButton;
		public Text m_BuildVersionText;

		/// <summary>
		/// Recent play data. Set once on open.
		/// </summary>
		private RecentPlayData _recentPlay;

		private void Awake()
		{
		}

		/// <summary>
		/// Raises the open or close event. Intances if we should show the continue button or not.
		/// </summary>
		/// <param name="open"></param>
		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);

			UpdateIncubatorVisibilityImage(open);

			if (open) {
				// The recent play data is read once per open. OnContinueLastPlayed and
				// ShowContinueButton both use this copy, so they depend on the panel having been
				// opened first.
				_recentPlay = RecentPlayData.GetLastPlayedGameData();
				m_ShowContinueButton = _recentPlay.IsValid;
			} else {
				m_ShowContinueButton = false;
			}

			if (m_ShowContinueButton) {
				// Runs only when the continue button will show, so the initial selection always
				// ends up on the continue button and the create button is never chosen here.
				YGUIMenuItemSelector.ElementToBeSelected = m_ContinueButton.gameObject;
				// Assign the initial selection based on if we should show the
				// continue button or not. If we show the continue button then
				// it gets the first selection. If we don't, the first
				// selection goes to the "New..." button. This prevents user
				// confusion.
				m_InitialSelection = m_ShowContinueButton ? m_ContinueButton.gameObject : m_CreateButton.gameObject;
				YGUIMenuItemSelector.ElementToBeSelected = m_InitialSelection;
				// ElementToBeSelected can be null, even after being set:
				// behaviour depends on OnlyShowSelectionForControllers.
				if (!YGUIMenuItemSelector.ShouldSelElementsBeHilighted())
					m_InitialSelection = null;
			}

			m_ContinueGameInfo.gameObject.SetActive(m_ShowContinueButton);
			m_EarlyAccessText.enabled = open;
			ToggleBuildVerText(open);
			m_LoggedInUserName.gameObject.SetActive(open);
			if (open) {
				// This runs on every open and sets the selection again, replacing whatever the
				// block above assigned.
				YGUIMenuItemSelector.ElementToBeSelected = m_ShowContinueButton ? m_ContinueButton.gameObject : m_CreateButton.gameObject;
				CGUIPanelLifeModeYlandListOnline.HostingSelected = false;
				ShowContinueButton(m_ShowContinueButton);
				m_LoggedInUserName.text = string.Empty;
			} else {
				// Closing hides the sign post, the continue button and the recent info box, and
				// stops any coroutines running on this component.
				m_SceneManager.ShowRelevantSignPost(false);
				m_ContinueButton.gameObject.SetActive(false);
				m_RecentYlandInfoBox.SetActive(false);
				StopAllCoroutines();
			}
			// The join button is re-enabled on both open and close.
			m_JoinButton.interactable = true;

			// On open this receives the data that was just loaded above.
			if (open)
				m_SceneManager.ShowRecentSaveSpecifics(_recentPlay);
			else
				m_SceneManager.HideRecentSaveSpecifics();
		}

		/// <summary>
		/// Update this instance. Evaluates if we turn the character using mouse
		/// or gamepad controls.
		/// </summary>
		protected void Update()
		{
			// The base panel update runs before the character rotation input is read.
			base.Update();
			// Evaluate turning character
			EvaluateCharRotInput();
		}

		private void EvaluateCharRotInput()
		{
			// The horizontal mouse axis is scaled by -5 degrees with no deltaTime. For example, an
			// axis value of 0.4 turns the character -2 degrees in that frame.
			float fAngle = 0;

			bool gamePad = g.GamepadActive;
			// The mouse rotates the character only when no gamepad is active. Gamepad turning goes
			// through OnGamepadTurnLeft and OnGamepadTurnRight instead.
			if (!gamePad) {
				if (Input.GetMouseButton(0))
					fAngle = Input.GetAxis("Mouse X") * -5;
			}

			// The actor may not exist yet, and a zero angle skips the rotation call.
			if (fAngle != 0 && m_SceneManager.Actor != null) {
				m_SceneManager.Actor.transform.Rotate(Vector3.up, fAngle);
			}
		}
		/// <summary>
		/// Evaluates based on date if the small incubator image should be
		/// shown on mail menuor not.
		/// </summary>
		/// <param name="open"></param>
		private void UpdateIncubatorVisibilityImage(bool open)
		{
			// Visibility is only evaluated on open. On close the panel is left in whatever state
			// it already had.
			if (open) {
				DateTime dtOctober = new DateTime(2016, 11, 1);
				m_IncubatorPanelGO.SetActive(DateTime.Today >= dtOctober);
			}
		}

		/// <summary>
		/// Shows the continue button and related informations based on the
		/// supplied bool of <c>show</c>. This bool is supplied by the
		/// <c>OnOpenOrClose</c> method.
		/// </summary>
		/// <param name="show">If set to <c>true</c> show.</param>
		private void ShowContinueButton(bool show)
		{
			if (show) {
				// The name is read only when showing, because _recentPlay is then known to be
				// valid.
				m_ContinueInfoText.text = "TO " + _recentPlay.Name;
			}

			m_ContinueButton.gameObject.SetActive(show);

			// Update the controller navigation rules
			foreach (Button b in m_LeftColumnButtons) {
				Navigation n = b.navigation;
				if (show)
					n.selectOnRight = m_ContinueButton;
				else
					n.selectOnRight = null;

				b.navigation = n;
			}
		}

		/// <summary>
		/// Toggles the build ver text.
		/// </summary>
		/// <param name="show">If set to <c>true</c> show.</param>
		public void ToggleBuildVerText(bool show)
		{
			m_BuildButton.gameObject.SetActive(show);

			// Builds three lines: the logged-in user name in upper case, the build version, and
			// the changelog hint in angle brackets.
			m_BuildVersionText.text = g.LangManager.GetTextValue("gui.general.loggedAs", false) + " " + Credentials.UserName.ToUpper()
				+ "\n" + g.LangManager.GetTextValue("gui.starter.labelGameBuildInfo", false) + " " + GameVersion.CurrentCompleteVersionString
				+ "\n< " + g.LangManager.GetTextValue("gui.starter.labelShowChangelog", false) + " >";
		}

		#region GUI events

		public void OnContinueLastPlayed()
		{
			// Nothing happens when there is no valid last session, even though the button was
			// clicked.
			if (_recentPlay.IsValid) {
				m_LogoObject.SetActive(false);
				// The type decides which save class Data is cast to. Any type other than the two
				// scenario types is treated as a game world backed by YlandSaveData, and a
				// mismatched type would make the cast throw.
				if (_recentPlay.Type == RecentPlayType.Play) {
					YlandSaveData saveData = (YlandSaveData)_recentPlay.Data;
					ScenarioSettings scenarioSettings = saveData.LoadScenario().LoadScenarioSettings();
					m_SceneManager.ContinueGame(saveData.LoadSettings(), scenarioSettings);
				} else if (_recentPlay.Type == RecentPlayType.EditScenario) {
					m_SceneManager.EditScenarioWorld(((ScenarioSaveData)_recentPlay.Data).LoadScenarioSettings());
				} else {
					m_SceneManager.EditGameWorld(((YlandSaveData)_recentPlay.Data).LoadSettings());
				}
			}
		}

		/// <summary>
		/// Pressing the play button brings us straight to the game.
		/// </summary>
		/// <param name="next">A default param given by the GUI.</param>
		public void OnPlayPressed(bool next = true)
		{
			// Clearing the current selection before switching panels stops the old button from
			// staying selected under the new panel.
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
			g.PanelManager.ShowPanel(m_SceneManager.m_PanelScenarioList);
		}

		/// <summary>
		/// Pressing the edit button brings us to the edit world screen with loading a empty scenario settings.
		/// </summary>
		/// <param name="next">A default param given by the GUI.</param>
		public void OnEditPressed(bool next = true)
		{
			// Special case for create menu when user hasn't any ylands yet.
			// This already creates blank ScenarioSettings that we can edit as
			// worlds.
			var ss = YSaveManager.Instance.AddEmptyWorldScenario();
			m_SceneManager.EditScenarioWorld(ss);
		}

		/// <summary>
		/// Called when the user clicks the incubator image. Leads us to
		/// external website.
		/// </summary>
		public void OnIncubatorClicked()
		{
			Application.OpenURL("https://incubator.example");
		}
		/// <summary>
		/// Called when the user clicks the yt tutorial button. Leads us to
		/// external website.
		/// </summary>
		public void OnYTTutorialClicked()
		{
			Application.OpenURL("https://www.youtube.com/watch?v=3YkQ-XOuVh4");
		}

		/// <summary>
		/// Called when the user clicks the join button. Leads us to online
		/// games list.
		/// </summary>
		public void OnJoinPressed(bool next = true)
		{
			g.PanelManager.ShowPanel(m_SceneManager.m_PanelOnlineGamesList);
		}

		private void OnJoinPressed_DEBUG(bool next = true)
		{
			SessionBrowser.StartBrowsing(OnSessionListUpdated_DEBUG, null, NetworkGameVisibility.LAN_AND_INTERNET);
		}

		private void OnSessionListUpdated_DEBUG(IEnumerable<SessionInfo> sessions)
		{
			var firstDebugs = sessions.FirstOrDefault(x => x.Descriptor.YlandName.Equals(".DEBUG_GAME"));
			if (firstDebugs != null) {
				Debug.Log("CONNECTING CLIENT");
				Debug.LogError("N/A");
				SessionBrowser.StopBrowsing();
			}
		}

		/// <summary>
		/// Called when the user clicks the configure button. Leads us to configure panel.
		/// </summary>
		public void OnConfigurePressed(bool next = true)
		{
			// The configuration is started before the panel is shown, so the panel opens with its
			// prepared state.
			m_SceneManager.ConfigPanels.ConfigPanelTop.StartConfiguration();
			g.PanelManager.ShowPanel(m_SceneManager.ConfigPanels.ConfigPanelTop);
		}

		/// <summary>
		/// Called when the user clicks the changelog button. Leads us to
		/// changelog panel.
		/// </summary>
		public void OnOpenChangelog()
		{
			m_SceneManager.EnableChangeLogPanel(true);
		}

		/// <summary>
		/// Called when exiting to title screen. Leads us to log in screen.
		/// </summary>
		public void OnLogOff()
		{
			m_SceneManager.MoveCamFromLogScreen(false, false);
		}

		/// <summary>
		/// Called when the exit button is clicked. Leads us to quitting the game.
		/// </summary>
		public void OnExitPressed(bool next = true)
		{
			Quitter.Quit();
		}

		/// <summary>
		/// Fades in the continue game information text.
		/// </summary>
		public void ShowContinueGameInfo()
		{
			// The info fades up to full alpha on hover and back to 0.75 when the hover leaves, so
			// it never disappears completely. Both fades ignore the time scale.
			m_ContinueGameInfo.CrossFadeAlpha(1.0f, 0.15f, true);
		}

		/// <summary>
		/// Called when the mouse hover leaves continue last played button. Hides the relevant data.
		/// </summary>
		public void HideContinueGameInfo()
		{
			m_ContinueGameInfo.CrossFadeAlpha(0.75f, 0.25f, true);
		}

		/// <summary>
		/// Called when hovering over a button. If the hover was over continue
		/// last played button, then show the relevant data.
		/// </summary>
		/// <param name="instigator">Instigator.</param>
		public void OnButtonHoverOver(GameObject instigator = null)
		{
			// Hovers over any other button are ignored.
			if (instigator == m_ContinueButton.gameObject)
				ShowContinueGameInfo();
		}

		/// <summary>
		/// Called when leaving hover over a button. If the hover was over
		/// continue last played button, then hide the relevant data.
		/// </summary>
		/// <param name="instigator">Instigator.</param>
		public void OnButtonHoverLeft(GameObject instigator = null)
		{
			if (instigator == m_ContinueButton.gameObject)
				HideContinueGameInfo();
		}

		/// <summary>
		/// Called when user presses left button on the gamepad. Handles the
		/// speed and direction "of that" spinning menu object.
		/// </summary>
		public void OnGamepadTurnLeft()
		{
			// The 250 degrees per second rate is scaled by frame time. At 60 frames per second
			// this gives about 4.17 degrees per call. The right turn uses the same rate with the
			// opposite sign.
			if (m_SceneManager.Actor != null)
				m_SceneManager.Actor.transform.Rotate(Vector3.up, 250.0f * Time.deltaTime);
		}

		/// <summary>
		/// Called when user presses right button on the gamepad. Handles the
		/// speed and direction "of that" spinning menu object.
		/// </summary>
		public void OnGamepadTurnRight()
		{
			if (m_SceneManager.Actor != null)
				m_SceneManager.Actor.transform.Rotate(Vector3.up, -250.0f * Time.deltaTime);
		}
		#endregion GUI events
	}

} // namespace ylands.gui
