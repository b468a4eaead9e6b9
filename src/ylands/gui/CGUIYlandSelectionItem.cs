/*
 * Drives one row of a starter-screen list that can stand for a scenario, a saved yland or an
 * online session, depending on which Init overload filled it. Init fills the name, thumbnail, info
 * text and avatar indicator. Highlight recolors the row's button and shows the per-list action
 * buttons while the row is selected. The click and action handlers forward to the parent panel
 * that Init stored, or to the CStarterScene found by name, so Init must run before any handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ylands.persistence;

namespace ylands.gui
{
	public class CGUIYlandSelectionItem : MonoBehaviour
	{
		public Text m_ItemText;
		public Text m_ItemText2;
		public Color m_SelectedEntryColor;
		public Color m_ListActiveSelectedEntryColor;

		public YlandSettings m_Settings;
		public ylands.mp.SessionInfo m_Session;
		public ScenarioSettings m_Scenario;

		public InputField m_TextInput;
		public Button m_ConvertToLifeModeButton;
		public Toggle m_IsFavoriteToggle;

		public Image m_HasUserAvatarImg;
		public Color m_IndicatorColorDisabled;
		public Color m_IndicatorColorEnabled;

		public bool m_HasNoDetailVersion = false;
		public Image  m_SelectionBorder;

		public GameObject[] m_VisibleWhenSelectedEditList;
		public GameObject[] m_VisibleWhenSelectedBasicList;
		
		public Text m_ScenarioIncompleteWarning;

		private CGUIPanel m_ParentPanel;
		private Button m_Button;

		private Color m_ColorDefaultPressed;
		private Color m_ColorDefaultHilite;
		private Color m_ColorDefaultNormal;

		private string m_PlayerActorName = string.Empty;

		private bool m_ItemListIsActive = false;

		// optional image support
		public RawImage m_MapImage;
		public Text m_InfoText;
		public Text m_InfoTextValue;
		private string m_ScenarioName = string.Empty;

		private bool m_PlayerExists = false;
		private bool m_PlayerIsDead = false;

		private CStarterScene m_SceneManager;

		public object GetEntrySelectionId()
		{
			// Returns the first non-null of yland settings, scenario, or session id; the object
			// cast lets ?? chain these unrelated types, and when both others are null m_Session
			// must be set.
			return m_Settings ?? (object)m_Scenario ?? m_Session.Descriptor.SessionId;
		}

		private void Awake()
		{
			m_Button = gameObject.GetComponent<Button>();

			// The default button colors are captured once, so Highlight(false) can restore them
			// after recoloring.
			m_ColorDefaultPressed = m_Button.colors.pressedColor;
			m_ColorDefaultHilite = m_Button.colors.highlightedColor;
			m_ColorDefaultNormal = m_Button.colors.normalColor;
		}

		/// <summary>
		/// Scenario overload: when the row is selected and has a detail version it goes through
		/// RefreshDetails; otherwise it fills the description, the author and the count of saves
		/// made from this scenario.
		/// </summary>
		public void Init(ScenarioSettings settings, int idx, CGUIPanel parentList, bool isSelected = false)
		{
			m_Session = null;
			m_Settings = null;
			m_Scenario = settings;
			m_ParentPanel = parentList;
			var scenarioName = settings.GetLocalizedName();
			m_ItemText.text = CTextTools.PerformTextMagic(scenarioName);
			var saveManager = YSaveManager.Instance;
			SelectionBorderVisible = isSelected;
			// Square icons get an 80x80 image and any other aspect a 128x80 one; for example, a
			// 256x256 icon becomes 80x80 and a 512x384 icon becomes 128x80.
			if (settings.mIcon != null)
			{
				RectTransform rt = m_MapImage.GetComponent<RectTransform>();
				m_MapImage.texture = settings.mIcon;

				//this automagically sets back attribute for 4:3 images
				if (settings.mIcon.width == settings.mIcon.height)
				{
					rt.sizeDelta = new Vector2(80, 80);
				}
				else
				{
					rt.sizeDelta = new Vector2(128, 80);
				}
			}

			if (isSelected && !m_HasNoDetailVersion)
			{
				RefreshDetails();
			}
			else
			{
				// When this count is above zero it is shown in the second text and the indicator
				// takes the enabled color; for example, 3 saves show "3".
				int totalAtNo = saveManager.GetAllGamesFromScenario(m_Scenario).Count;

				// Builtin scenarios always count as complete, others only when their world data
				// type is EXACT_YLAND; otherwise the warning replaces the info text.
				bool playerHasYlandOnStart = settings.Builtin || SelectedScenarioHasYland();
				m_ScenarioIncompleteWarning.enabled = !playerHasYlandOnStart;
				m_InfoText.enabled = playerHasYlandOnStart;
				m_InfoText.text = CTextTools.PerformTextMagic(m_Scenario.Description);
				if (settings.Builtin)
				{
					m_InfoTextValue.text = LanguageManager.Instance.GetTextValue("actor.builtinScenarios.authorTeamYlands");
				}
				else
				{
					m_InfoTextValue.text = m_Scenario.AuthorNickName;
				}
				
				// Assigned even when mIcon is null, unlike the sized branch above.
				m_MapImage.texture = m_Scenario.mIcon;

				if (totalAtNo > 0)
				{
					m_ItemText2.text = totalAtNo.ToString();
					ToggleUserAvatarImg(true);
				}
				else
				{
					m_ItemText2.text = string.Empty;
					ToggleUserAvatarImg(false);
				}
			}
		}

		/// <summary>
		/// Saved-yland overload: it marks obsolete saves in red, loads the save to see whether the
		/// current credentials own an avatar and which scenario the save came from, then shows
		/// either the details or the modification time.
		/// </summary>
		public void Init(YlandSettings settings, int idx, CGUIPanel parentList, bool showDetails = false)
		{
			m_Session = null;
			m_Settings = settings;
			m_ParentPanel = parentList;

			if (settings.mSaveInvalid)
			{
				m_ItemText.text = "<color=red>[OBSOLETE FORMAT]</color> " + settings.mName;
			}
			else
			{
				m_ItemText.text = settings.mName;
			}

			if (settings.mTexture2D != null)
			{
				RectTransform rt = m_MapImage.GetComponent<RectTransform>();
				m_MapImage.texture = settings.mTexture2D;

				//this automagically sets back attribute for 4:3 images
				if (settings.mTexture2D.width == settings.mTexture2D.height)
				{
					rt.sizeDelta = new Vector2(80, 80);
				}
				else
				{
					rt.sizeDelta = new Vector2(128, 80);
				}
			}

			// The save data and scenario settings are loaded inside Init, so every row built does
			// this loading work.
			YlandSaveData data = ylands.g.Saves.GetSaveData(settings);

			// An avatar for Credentials.Id sets m_PlayerExists and supplies the name shown in the
			// details; m_PlayerIsDead is not touched here.
			AvatarInfo avatarInfo = data.FindAvatarInfo(Credentials.Id);

			if (avatarInfo == null)
			{
				m_PlayerExists = false;
			}
			else
			{
				m_PlayerExists = true;
				m_PlayerActorName = avatarInfo.Name;
			}

			var swData = data.LoadScenario();
			m_ScenarioName = swData.LoadScenarioSettings().GetLocalizedName();

			if (showDetails)
			{
				RefreshDetails();
			}
			else
			{
				// Custom format: 24-hour time, two spaces, then the day without a leading zero, a
				// two-digit month and a four-digit year.
				m_ItemText2.text = settings.mModifiedDateTime.ToString("HH:mm  d.MM.yyyy");
			}

			// Syncs the toggle to the saved flag; since ToggleFavorite writes only when the two
			// differ, any call it makes right after this sync saves nothing.
			if (m_IsFavoriteToggle.isOn != settings.mIsFavorite)
			{
				m_IsFavoriteToggle.isOn = settings.mIsFavorite;
			}
			ToggleUserAvatarImg(m_PlayerExists);
		}

		/// <summary>
		/// Session overload: the list view shows "@ host" in the second text, while the detail view
		/// writes host and scenario lines into the info text; the avatar indicator always shows as
		/// absent.
		/// </summary>
		public void Init(ylands.mp.SessionInfo session, int idx, CGUIPanel parentList, bool showDetails = false)
		{
			m_Settings = null;
			m_Session = session;
			m_ParentPanel = parentList;

			ylands.mp.SessionDescriptorToken settings = session.Descriptor;
			m_ItemText.text = settings.YlandName;

			if (showDetails == false)
			{
				m_ItemText2.text = "@ " + settings.HostUsername;
			}
			else
			{
				m_InfoText.text = LanguageManager.Instance.GetTextValue("starter.gameListOnline.detail.gameHosted") + " " + settings.HostUsername + "\n";
				m_InfoText.text += LanguageManager.Instance.GetTextValue("starter.gameListOnline.detail.scenarioName") + " " + settings.ScenarioName + "\n";
			}

			m_PlayerExists = false;
			m_PlayerIsDead = false;

			ToggleUserAvatarImg(m_PlayerExists);
		}

		/// <summary>
		/// Does nothing when no indicator image is assigned.
		/// </summary>
		void ToggleUserAvatarImg(bool userHasAvatar)
		{
			if (m_HasUserAvatarImg)
			{
				m_HasUserAvatarImg.color = userHasAvatar ? m_IndicatorColorEnabled : m_IndicatorColorDisabled;
			}
		}

		/// <summary>
		/// Builds the detail text: a game-type line when a scenario name is known, then a newline
		/// and one avatar-state label, with the avatar name upper-cased in parentheses, such as "(
		/// NAME )".
		/// </summary>
		private void RefreshDetails()
		{
			LanguageManager langMgr = LanguageManager.Instance;

			if (m_MapImage != null)
			{
				// Needs m_Settings or m_Scenario to be set; the image is hidden when the chosen
				// texture is null.
				m_MapImage.texture = m_Settings != null ? m_Settings.mTexture2D : m_Scenario.mIcon;
				m_MapImage.enabled = m_MapImage.texture != null;
			}

			
			if (m_InfoText && !string.IsNullOrEmpty(m_ScenarioName))
			{
				m_InfoText.text = langMgr.GetTextValue("starter.ylandsList.detail.labelGameType") + ": " + m_ScenarioName;
			}
			else
			{
				m_InfoText.text = string.Empty;
			}

			string playerInfo = string.Empty;
			// Picks one of three localized avatar-state labels from m_PlayerExists and
			// m_PlayerIsDead.
			if (!m_PlayerExists)
			{
				playerInfo = langMgr.GetTextValue("starter.ylandsList.detail.labelAvatarNonExistant");
			}
			else if (!m_PlayerIsDead)
			{
				playerInfo = langMgr.GetTextValue("starter.ylandsList.detail.labelAvatarPresent");
			}
			else
			{
				playerInfo = langMgr.GetTextValue("starter.ylandsList.detail.labelAvatarPresentDead");
			}

			if (m_PlayerExists && !string.IsNullOrEmpty(m_PlayerActorName))
			{
				playerInfo += " ( " + m_PlayerActorName.ToUpper() + " )";
			}

			if (m_InfoText)
			{
				m_InfoText.text += "\n" + playerInfo;
			}
		}

		/// <summary>
		/// Sets all three button color states either to the selection color or back to the captured
		/// defaults. The selection color is the list-active variant when this row's parent list
		/// content is the panel's active one. With delayed on an active object, the call retries
		/// after 0.1 s instead.
		/// </summary>
		public void Highlight(bool enable, bool delayed = false)
		{
			//delayed until the private list is hidden - this is probably a bug in unity, but hey, this is fine for now
			if (delayed && gameObject.activeInHierarchy)
			{
				StartCoroutine(HighlightDelay(enable));
				return;
			}

			if (!enable)
			{
				// Disabling hides the selection border, while enabling leaves it as Init set it.
				SelectionBorderVisible = false;
			}
			// Remembered so Refresh can reapply the same state.
			m_ItemListIsActive = enable;

			Color eselColor = IsParentListActive() ? m_ListActiveSelectedEntryColor : m_SelectedEntryColor;

			ColorBlock cb = m_Button.colors;
			cb.normalColor = enable ? eselColor : m_ColorDefaultNormal;
			cb.highlightedColor = enable ? eselColor : m_ColorDefaultHilite;
			cb.pressedColor = enable ? eselColor : m_ColorDefaultPressed;
			m_Button.colors = cb;

			//Highlight selected entry buttons - a quickfix until a proper list is made
			if (m_ParentPanel == SceneManager.m_EditScenariosListPanel)
			{
				var buttons = m_VisibleWhenSelectedEditList;
				foreach (GameObject go in buttons)
				{
					go.SetActive(enable);
				}
			}
			else if (m_ParentPanel == SceneManager.m_ScenariosListPanel)
			{
				var buttons = m_VisibleWhenSelectedBasicList;
				foreach (GameObject go in buttons)
				{
					go.SetActive(enable);
				}
			}

		}
		
		private IEnumerator HighlightDelay(bool enable)
		{
			// After the wait, a request to enable is dropped if the parent panel has selected
			// another row since; a disable always goes through.
			yield return YieldersUtil.WaitForSeconds(.1f);

			//check if we are still selected
			if (enable && m_ParentPanel.SelectedEntryGO != gameObject) yield break;
			

			Highlight(enable, false);
		}

		// this is called from the EntryGO
		public void OnClick()
		{
			// Clears any locked panel-button selection, hands all three sources to the parent
			// panel, then records the click time there.
			YGUIPanelButton.UnlockAnySelection(true);

			m_ParentPanel.SetSelectedEntry(m_Settings, m_Session, gameObject, m_Scenario);

			m_ParentPanel.LastTimeClickedChoice = Time.time;
		}

		public void OnNameChangeSubmit()
		{
		}

		public void ToggleFavorite()
		{
			// A toggle already in sync does nothing; otherwise the flag is saved under the same
			// name and the panel refreshed. This works only on yland rows, where m_Settings is
			// set.
			if (m_Settings.mIsFavorite != m_IsFavoriteToggle.isOn)
			{
				m_Settings.mIsFavorite = m_IsFavoriteToggle.isOn;
				YSaveManager.Instance.ModifySave(m_Settings, m_Settings.mName, m_Settings.mIsFavorite);
				m_ParentPanel.RefreshPanel();
			}
		}

		/// <summary>
		/// The casts here and in the forwarders below throw unless the parent is a
		/// CGUIPanelGeneralYlandList.
		/// </summary>
		public void OnSelEntryCreateScenario()
		{
			((CGUIPanelGeneralYlandList)m_ParentPanel).OnSelEntryCreateScenario();
		}

		public void OnSelEntryDelete()
		{
			// The delete runs only from the confirm callback; the cancel callback is empty.
			SceneManager.EnableGenConfirmPanel(
				true,
				m_ItemText.text + "\n\n" + LanguageManager.Instance.GetTextValue("gui.generalConfirmPanel.deleteSelectedGame"),
				() => DeleteEntry(),
				() => { });
		}

		private void DeleteEntry()
		{
			((CGUIPanelGeneralYlandList)m_ParentPanel).OnSelEntryDelete();
		}

		public void OnSelEntryModify()
		{
			((CGUIPanelGeneralYlandList)m_ParentPanel).OnSelEntryModify();
		}

		public void OnSelEntryDuplicate()
		{
			((CGUIPanelGeneralYlandList)m_ParentPanel).OnSelEntryDuplicate();
		}

		public void OnSelEntryShare()
		{
			((CGUIPanelGeneralYlandList)m_ParentPanel).OnSelEntryShare();
		}

		public void OnScenarioEdit()
		{
			// Init edit scenario panel with current scenario
			SceneManager.m_PanelScenarioEdit.Init(m_Scenario);
			g.PanelManager.ShowPanel(SceneManager.m_PanelScenarioEdit);
		}

		public void OnScenarioRemove()
		{
			SceneManager.EnableGenConfirmPanel(
				true,
				m_ItemText.text + "\n\n" + LanguageManager.Instance.GetTextValue("gui.generalConfirmPanel.deleteSelectedScenario"),
				() => RemoveScenario(),
				() => { });
		}

		private void RemoveScenario()
		{
			// Deletes the save first, then clears the edit list's selection so it no longer refers
			// to the removed scenario, then rebuilds the list.
			YSaveManager.Instance.DeleteSave(m_Scenario);
			((CGUIPanelEditScenariosList)SceneManager.EditScenarioListPanel).ClearSelectedEntry();
			((CGUIPanelEditScenariosList)SceneManager.EditScenarioListPanel).RefreshList();
		}

		public void OnScenarioClone()
		{
			// Rebuilds the edit list after cloning so the copy appears in it.
			YSaveManager.Instance.CloneSave(m_Scenario);
			((CGUIPanelEditScenariosList)SceneManager.EditScenarioListPanel).RefreshList();
		}
		

		private bool RenameActive()
		{
			return false;
		}

		public void Refresh()
		{
			// Reapplies the last highlight state, recomputing the color from whether the parent
			// list is active now.
			Highlight(m_ItemListIsActive);
		}

		private bool IsParentListActive()
		{
			// True when this row sits directly under the panel's active list content object.
			return m_ParentPanel.ActiveListContent == transform.parent.gameObject;
		}
		
		private bool SelectedScenarioHasYland()
		{
			ScenarioWorld swData = YSaveManager.Instance.GetScenarioSaveData(m_Scenario).LoadScenarioWorld();
			if (swData.YlandDataType != ScenarioWorld.DataType.EXACT_YLAND)
			{
				return false;
			}

			return true;
		}

		private CStarterScene SceneManager
		{
			get
			{
				// Looked up by GameObject name on first use and cached; Unity's == treats a
				// destroyed component as null, which triggers a fresh lookup.
				if (m_SceneManager == null)
				{
					m_SceneManager = GameObject.Find("SceneManager").GetComponent<CStarterScene>();
				}
				return m_SceneManager;
			}
		}

		public bool PlayerExists
		{
			get
			{
				return m_PlayerExists;
			}
		}

		public bool PlayerLives
		{
			get
			{
				// This is also true for rows without an avatar, so read PlayerExists first.
				return !m_PlayerIsDead;
			}
		}
		
		
		bool SelectionBorderVisible
		{
			// Reads false and ignores writes when no border image is assigned.
			get { return m_SelectionBorder ? m_SelectionBorder.enabled : false; }
			set
			{
				if (m_SelectionBorder)
				{
					m_SelectionBorder.enabled = value;
				}
			}
		}
	}
}
