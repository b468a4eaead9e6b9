/*
 * Lists saved ylands either for one active scenario or, when no scenario is set, all saves so one
 * can be picked for a scenario. Opening the panel fills the scenario header (author, localized
 * name, description, icon), then rebuilds a fixed page of 16 slots. The page holds favorites
 * first, each group sorted by name or by newest modification, filtered by the base class, offset
 * by the scrollbar and padded with empty placeholder buttons. Hovering or selecting a button
 * records its game and the active scenario, which OnPlay later continues. Respawn rules text is
 * built from the scenario's player roles and is only shown when they all agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ylands.g;
using static ylands.gui.g;
using ylands.persistence;
using ylands.scripts;

namespace ylands.gui
{
	public class CGUIPanelLifeModeYlandList : CGUIPanelGeneralYlandList
	{
		/// <summary>
		/// Page capacity: real buttons plus empty placeholders always add up to this count after a
		/// rebuild.
		/// </summary>
		private const int MAX_CUSTOM_SCENARIOS_PER_PAGE = 16;
		/// <summary>
		/// Null switches the panel into "select a yland for a scenario" mode (see
		/// IsSelectingYlandForScenario), which lists every save instead of one scenario's games.
		/// </summary>
		private ScenarioSettings m_ActiveScenario = null;

		public UnityEngine.UI.Button m_NewGameButton;
		public UnityEngine.UI.Button m_ContinueButton;
		public UnityEngine.UI.Button m_PickButton;

		public UnityEngine.UI.Text m_DefaultHeaderText;
		public UnityEngine.UI.Text m_YlandSelecttHeaderText;
		public UnityEngine.UI.Text m_AdditionalHeaderText;
		public UnityEngine.UI.RawImage m_AdditionImageRaw;
		public UnityEngine.UI.Text m_ScenarioAuthor;
		public UnityEngine.UI.Text m_ScenarioName;
		public UnityEngine.UI.Text m_ScenarioDesc;
		public UnityEngine.GameObject m_CustomScenarioButtonPrefab;
		public UnityEngine.GameObject m_CustomScenarioButtonEmptyPrefab;
		public UnityEngine.Transform m_CustomScenariosButtonsParent;
		public UnityEngine.Sprite m_ScenarioSpriteLearn;
		public UnityEngine.Sprite m_ScenarioSpriteSurvive;
		public UnityEngine.Sprite m_ScenarioSpriteCreate;
		public UnityEngine.UI.Image m_AdditionImage;
		public UnityEngine.UI.Text m_SortButtonText;
		public UnityEngine.UI.Text m_RespawnRules;
		private List<YGUIScenarioPreviewButton> m_CustomScenariosButtons = new List<YGUIScenarioPreviewButton>();
		private List<UnityEngine.GameObject> m_CustomEmptyScenariosButtons = new List<UnityEngine.GameObject>();
		/// <summary>
		/// True means both groups are ordered by name; OnChangeSortPressed flips it and the sort
		/// button then names the other mode.
		/// </summary>
		private bool m_SortedAlphabetically = true;
		/// <summary>
		/// Last button hovered or selected; ShowAdvOptionsForSelected acts on it and does nothing
		/// while it is null.
		/// </summary>
		private YGUIScenarioPreviewButton m_CurrentlySelectedButton = null;


		/// <summary>
		/// Must be called before the panel opens, because OnOpenOrClose reads the scenario to
		/// choose mode, header and respawn text.
		/// </summary>
		public void Init(ScenarioSettings activeScenario)
		{
			m_ActiveScenario = activeScenario;
		}


		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);

			if (open)
			{
				// In selection mode the new-game button and default header are hidden and the
				// selection header is shown instead.
				m_NewGameButton.gameObject.SetActive(!IsSelectingYlandForScenario);
				m_PickButton.gameObject.SetActive(false);
				m_DefaultHeaderText.gameObject.SetActive(!IsSelectingYlandForScenario);
				m_YlandSelecttHeaderText.gameObject.SetActive(IsSelectingYlandForScenario);

				if (m_ActiveScenario != null)
				{
					// The built-in author is stored as a literal bracketed key and is swapped for
					// its localized text; other authors are shown upper-cased.
					if (m_ActiveScenario.AuthorNickName.Equals("[actor.builtinScenarios.authorTeamYlands]"))
					{
						m_ScenarioAuthor.text = LanguageManager.Instance.GetTextValue("actor.builtinScenarios.authorTeamYlands", false);
					}
					else
					{
						m_ScenarioAuthor.text = m_ActiveScenario.AuthorNickName.ToUpper();
					}

					// Both images are cleared first so that at the end exactly the one that was
					// assigned gets enabled.
					m_AdditionImage.sprite = null;
					m_AdditionImageRaw.texture = null;

					// Built-in scenarios are recognized by upper-cased name and get a localized
					// name and bundled sprite; any other name keeps its text and uses the
					// scenario's own icon texture.
					string name = m_ActiveScenario.Name.ToUpper();

					if (name.Equals("LEARN"))
					{
						name = LanguageManager.Instance.GetTextValue("scenarios.builtin.name.learn", false);
						m_AdditionImage.sprite = m_ScenarioSpriteLearn;
					}
					else if (name.Equals("CREATE"))
					{
						name = LanguageManager.Instance.GetTextValue("scenarios.builtin.name.create", false);
						m_AdditionImage.sprite = m_ScenarioSpriteCreate;
					}
					else if (name.Equals("SURVIVE"))
					{
						name = LanguageManager.Instance.GetTextValue("scenarios.builtin.name.survive", false);
						m_AdditionImage.sprite = m_ScenarioSpriteSurvive;
					}
					else
					{
						m_AdditionImageRaw.texture = m_ActiveScenario.mIcon;
					}

					// Upper-cased again because the localized built-in name may not be upper case.
					m_ScenarioName.text = name.ToUpper();
					string desc = CTextTools.PerformTextMagic(m_ActiveScenario.Description).ToUpper();
					m_ScenarioDesc.text = desc;

					m_AdditionImage.enabled = m_AdditionImage.sprite != null;
					m_AdditionImageRaw.enabled = m_AdditionImageRaw.texture != null;
				}

				// A value of 1 makes RefreshGameButtons compute a shift of 0, so the list opens at
				// its first entry.
				this.m_Scrollbar.value = 1.0f;
				RefreshGameButtons();
				RefreshSortButtonText();
				// Only a real scenario has player roles to describe, and the rules lookup loads
				// that scenario's scripts.
				if (m_ActiveScenario != null)
					RefreshRespawnRules();
			}
		}


		public override void RefreshPanel()
		{
			RefreshGameButtons();
		}


		private void RefreshSortButtonText()
		{
			// The label names the mode the button switches to, not the current one: name order
			// shows the date label.
			m_SortButtonText.text = m_SortedAlphabetically ? LangManager.GetTextValue("gameList.sortButton.date", false) : LangManager.GetTextValue("gameList.sortButton.alphabet", false);
		}


		protected override void PopulateYlandList()
		{
			base.PopulateYlandList();

			YSaveManager saveManager = YSaveManager.Instance;
			// Reloads the save list so buttons reflect saves created or deleted since the last
			// rebuild.
			saveManager.InitSaves(false);
			RefreshButtonsStates();
			RefreshGameButtons();
		}


		private void RefreshGameButtons()
		{
			// The scrollbar value is read first so the page offset survives the teardown and
			// rebuild below.
			float curShift = m_Scrollbar.value;
			RemoveCustomScenariosButtons();
			RemoveEmptyCustomScenarioButtons();

			List<YlandSettings> yLandList = new List<YlandSettings>();
			YSaveManager saveManager = YSaveManager.Instance;
			int shift = 0;

			// Selection mode lists every save; otherwise only the games belonging to the active
			// scenario.
			if (IsSelectingYlandForScenario)
			{
				yLandList = SortedGamesList(saveManager.AllSaveGames);
			}
			else
			{
				yLandList = SortedGamesList(saveManager.GetAllGamesFromScenario(m_ActiveScenario));
			}
			yLandList = ApplyFilterToYlandList(yLandList);
			
			// Scrolling only exists when entries exceed the 16 slots; otherwise the list starts at
			// index 0 and the scrollbar is hidden.
			if (yLandList.Count > MAX_CUSTOM_SCENARIOS_PER_PAGE)
			{
				// Example with 25 entries and value 0.5: 12 - 6 = 6, /4 = 1.5 truncated to 1,
				// times 4 gives start index 4. Value 0 gives 12, showing entries 12 to 24 and 3
				// placeholders; value 1 gives 0. The offset is always a multiple of 4.
				int maxIGoodCoincidence = yLandList.Count - 13;
				shift = (int)((maxIGoodCoincidence - maxIGoodCoincidence * curShift) / 4f);
				shift *= 4;
				m_Scrollbar.gameObject.SetActive(true);
				// Handle length is the visible share of the list, e.g. 16/25 = 0.64.
				m_Scrollbar.size = 16.0f / yLandList.Count;
			}
			else
			{
				m_Scrollbar.gameObject.SetActive(false);
			}

			// Creation stops once 16 buttons exist, so entries past the page are skipped.
			CreateCustomScenariosButtonsFromList(yLandList, shift);
			m_SliderHandleImg.enabled = yLandList.Count > MAX_CUSTOM_SCENARIOS_PER_PAGE;
			// Fills the remaining slots up to 16 with placeholders.
			CreateEmptyCustomsScenariosButtons();
		}


		protected override void OnPlayerMovedScrollbar()
		{
			// Makes the scrollbar the EventSystem's current selection after the player drags it.
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(m_Scrollbar.gameObject);
		}


		/// <summary>
		/// Stores the button, its game and the active scenario, which OnPlay and
		/// ShowAdvOptionsForSelected read later; enable toggles the panel's press listener, and the
		/// current panel's button hints are refreshed when one exists.
		/// </summary>
		public void OnEntrySelectedOrMouseOver(YGUIScenarioPreviewButton instigator, bool enable)
		{
			m_CurrentlySelectedButton = instigator;
			m_SelectedEntrySettings = instigator.Game;
			m_SelectedScenario = m_ActiveScenario;
			gameObject.GetComponent<YGUIButtonPressListener>().IsActive = enable;

			if ( global::CSingleton<YGUIPanelManager>.Instance.Current != null )
			{
				global::CSingleton<YGUIPanelManager>.Instance.Current.RefreshButtonHints();
			}
		}


		public void ShowAdvOptionsForSelected()
		{
			if (m_CurrentlySelectedButton != null)
			{
				m_CurrentlySelectedButton.ShowAdvOptions();
			}
		}

		/// <summary>
		/// Splits the input into favorites and the rest, sorts each group with the current mode,
		/// and returns favorites followed by the others; the local lists hold those groups whatever
		/// their names say.
		/// </summary>
		private List<YlandSettings> SortedGamesList(List<YlandSettings> list)
		{
			List<YlandSettings> sortByDate = new List<YlandSettings>();
			List<YlandSettings> sortAlphabetically = new List<YlandSettings>();

			foreach (YlandSettings yl in list)
			{
				if (yl.mIsFavorite)
				{
					sortByDate.Add(yl);
				}
			}

			if(m_SortedAlphabetically)
				sortByDate = SortAlphabetically(sortByDate);
			else
				sortByDate = SortByDate(sortByDate);


			foreach (YlandSettings yl in list)
			{
				if (!yl.mIsFavorite)
				{
					sortAlphabetically.Add(yl);
				}
			}

			if (m_SortedAlphabetically)
				sortAlphabetically = SortAlphabetically(sortAlphabetically);
			else
				sortAlphabetically = SortByDate(sortAlphabetically);



			return sortByDate.Concat(sortAlphabetically).ToList(); ;
		}

		/// <summary>
		/// Temporarily pads "(2)" to "(9)" in names to "(02)" to "(09)" so they sort before "(10)":
		/// "A (9)" vs "A (10)" would otherwise order "(1" before "(9". The names are edited in
		/// place on the shared objects and then restored, so the returned list shows them unpadded.
		/// </summary>
		private List<YlandSettings> SortAlphabetically(List<YlandSettings> list)
		{
			foreach (YlandSettings yl in list)
			{
				for (int i = 2; i < 10; i++)
				{
					yl.mName = yl.mName.Replace("(" + i + ")", "(0" + i + ")");
				}
			}


					
			// OrderBy is stable, so entries with equal names keep their input order.
			List<YlandSettings> sortAlphabetically = list.OrderBy(x => x.mName).ToList();

			

			// Restores the names on the same objects the sorted list references.
			foreach (YlandSettings yl in list)
			{
				for (int i = 2; i < 10; i++)
				{
					yl.mName = yl.mName.Replace("(0" + i + ")", "(" + i + ")");
				}
			}

			return sortAlphabetically;
		}

		private List<YlandSettings> SortByDate(List<YlandSettings> list)
		{
			// Newest modification first.
			List<YlandSettings> sortByDate = list.OrderByDescending(x => x.mModifiedDateTime).ToList();

			return sortByDate;
		}

		/// <summary>
		/// Creates buttons from startIdx onward until the page holds 16; later iterations create
		/// nothing.
		/// </summary>
		private void CreateCustomScenariosButtonsFromList(List<YlandSettings> list, int startIdx = 0)
		{
			for (int i = startIdx; i < list.Count; i++)
			{
				if (m_CustomScenariosButtons.Count < MAX_CUSTOM_SCENARIOS_PER_PAGE)
				{
					CreateCustomScenarioButton(list[i]);
				}
			}
		}


		private void CreateEmptyCustomsScenariosButtons()
		{
			// Starts at the number of real buttons, so a full page gets no placeholders.
			for (int i = m_CustomScenariosButtons.Count; i < MAX_CUSTOM_SCENARIOS_PER_PAGE; i++)
			{
				CreateEmptyCustomsScenarioButton();
			}
		}


		/// <summary>
		/// The list is cleared right after Destroy calls so the next rebuild counts from zero;
		/// Unity destroys the objects at the end of the frame.
		/// </summary>
		private void RemoveCustomScenariosButtons()
		{
			foreach (YGUIScenarioPreviewButton button in m_CustomScenariosButtons)
			{
				UnityEngine.Object.Destroy(button.gameObject);
			}
			m_CustomScenariosButtons.Clear();
		}


		private void CreateEmptyCustomsScenarioButton()
		{
			// Placeholders have no game attached and are only tracked so they can be destroyed on
			// the next rebuild.
			UnityEngine.GameObject newButton = UnityEngine.Object.Instantiate(m_CustomScenarioButtonEmptyPrefab) ;
			m_CustomEmptyScenariosButtons.Add(newButton);

			newButton.transform.SetParent(m_CustomScenariosButtonsParent);
			newButton.SetActive(true);
			// Scale and position are reset after parenting so the layout under the parent places
			// the button regardless of the prefab's own transform.
			newButton.transform.localScale = UnityEngine.Vector3.one;
			newButton.transform.localPosition = UnityEngine.Vector3.zero;
		}


		private void RemoveEmptyCustomScenarioButtons()
		{
			foreach (UnityEngine.GameObject emptyButton in m_CustomEmptyScenariosButtons)
			{
				UnityEngine.Object.Destroy(emptyButton);
			}
			m_CustomEmptyScenariosButtons.Clear();
		}


		private void CreateCustomScenarioButton(YlandSettings scenario)
		{
			UnityEngine.GameObject newButton = UnityEngine.Object.Instantiate(m_CustomScenarioButtonPrefab);
			YGUIScenarioPreviewButton yBtn = newButton.GetComponent<YGUIScenarioPreviewButton>();
			m_CustomScenariosButtons.Add(yBtn);

			newButton.transform.SetParent(m_CustomScenariosButtonsParent);
			newButton.SetActive(true);
			newButton.transform.localScale = UnityEngine.Vector3.one;
			newButton.transform.localPosition = UnityEngine.Vector3.zero;
			// Init runs after the button is in the list and parented, binding it to the save it
			// represents.
			yBtn.Init(scenario);
		}

		
		/// <summary>
		/// Any scroll rebuilds the whole list, including reloading saves, using the new scrollbar
		/// value as the offset.
		/// </summary>
		public void ScrollbarValueChanged()
		{
			PopulateYlandList();
		}

		public bool IsSelectingYlandForScenario
		{
			get
			{
				return m_ActiveScenario == null;
			}
		}

		public ScenarioSettings ActiveScenario
		{
			get
			{
				return m_ActiveScenario;
			}
			set
			{
				m_ActiveScenario = value;
			}
		}


		/// <summary>
		/// Continues the save and scenario recorded by OnEntrySelectedOrMouseOver.
		/// </summary>
		public void OnPlay()
		{
			ForgetSelectedEntries();
			m_SceneManager.ContinueGame(m_SelectedEntrySettings, m_SelectedScenario);
		}


		public void OnCreateNew()
		{
			// Opens the new-game wizard for the active scenario.
			m_SceneManager.StartGameWizard(m_ActiveScenario);
		}


		public void OnBack()
		{
			PanelManager.GoBackInPanelSuccession();
		}

		/// <summary>
		/// The label refresh and list rebuild follow the flip so both reflect the new mode.
		/// </summary>
		public void OnChangeSortPressed()
		{
			m_SortedAlphabetically = !m_SortedAlphabetically;
			RefreshSortButtonText();
			PopulateYlandList();
		}

		/// <summary>
		/// Shows a mixed-rules message unless every player role has the same lives and death
		/// penalty; otherwise it describes the first role, with no roles reading as infinite lives.
		/// Scenario scripts are loaded here and again inside the identity check.
		/// </summary>
		private void RefreshRespawnRules()
		{
			LanguageManager langMan = LanguageManager.Instance;

			if (!HaveAllRolesIndeticalRespawnRules())
			{
				m_RespawnRules.text = langMan.GetTextValue("gui.starter.respawnRules.mixedRules", false);
			}
			else
			{
				bool validData = false;
				string outputStr = string.Empty;
				EditScenarioScripts scenarioScripts = YSaveManager.Instance.GetScenarioSaveData(m_ActiveScenario).LoadScenarioScripts();
				List<EditGameLogicObject> allRespawns = scenarioScripts.GetEditGameLogicObjects(typeof(EditPlayerRole)).ToList();

				foreach (EditGameLogicObject elo in allRespawns)
				{
					validData = true;
					EditPlayerRole role = elo as EditPlayerRole;
					// 0 lives means no respawn, a negative count means infinite lives, and a
					// positive count is formatted into the localized text, e.g. 3 lives.
					int lives = role.Respawn.GetRespawnCount();

					if(lives == 0)
						outputStr = langMan.GetTextValue("gui.starter.respawnRules.noRespawn", false);
					else if(lives < 0)
						outputStr = langMan.GetTextValue("gui.starter.respawnRules.infiniteLives", false);
					else
						outputStr = string.Format(langMan.GetTextValue("gui.starter.respawnRules.numberOfLives", false), lives);

					// Blank line between the lives text and the penalty text.
					outputStr += "\n\n";

					if (role.DeathPenalty == DeathPenaltyType.DestroyInventoryAndEquip)
					{
						outputStr += langMan.GetTextValue("gui.starter.respawnRules.equipAndInvDestroyed", false);
					}
					else if (role.DeathPenalty == DeathPenaltyType.DropEquipAndInventory)
					{
						outputStr += langMan.GetTextValue("gui.starter.respawnRules.equipAndInvDroppedDamaged", false);
					}
					else
					{
						if (role.DeathPenalty == DeathPenaltyType.DestroyInventory)
						{
							outputStr += langMan.GetTextValue("gui.starter.respawnRules.invDestroyed", false);
						}
						else if (role.DeathPenalty == DeathPenaltyType.DropInventory)
						{
							outputStr += langMan.GetTextValue("gui.starter.respawnRules.invDroppedDamaged", false);
						}

						if (role.DeathPenalty == DeathPenaltyType.DestroyEquip)
						{
							outputStr += langMan.GetTextValue("gui.starter.respawnRules.equipDestroyed", false);
						}
						else if (role.DeathPenalty == DeathPenaltyType.DropEquip)
						{
							outputStr += langMan.GetTextValue("gui.starter.respawnRules.equipDroppedDamaged", false);
						}
					}

					// Only the first role is read, which is enough because the check above found
					// all roles identical.
					break;
				}

				// No player roles at all is shown as infinite lives.
				if (!validData)
				{
					outputStr = langMan.GetTextValue("gui.starter.respawnRules.infiniteLives", false);
				}

				// The built-in Survive scenario always gets the inventory-dropped line appended
				// after the role text.
				if (m_ActiveScenario.Name.ToUpper().Equals("SURVIVE"))
				{
					outputStr = outputStr + "\n\n" + langMan.GetTextValue("gui.starter.respawnRules.invDroppedDamaged", false);
				}

				m_RespawnRules.text = outputStr;
			}
		}

		/// <summary>
		/// Compares every role's respawn count and death penalty with the previous role's; returns
		/// true for zero or one role. Example: lives 3, 3, -1 returns false at the third role.
		/// </summary>
		private bool HaveAllRolesIndeticalRespawnRules()
		{
			// The first role only seeds the saved values, so the -1 and None seeds are never
			// compared.
			bool init = true;
			int savedNumLives = -1;
			DeathPenaltyType savedDeathPenalty = DeathPenaltyType.None;

			EditScenarioScripts scenarioScripts = YSaveManager.Instance.GetScenarioSaveData(m_ActiveScenario).LoadScenarioScripts();
			List<EditGameLogicObject> allRespawns = scenarioScripts.GetEditGameLogicObjects(typeof(EditPlayerRole)).ToList();

			foreach (EditGameLogicObject elo in allRespawns)
			{
				EditPlayerRole role = elo as EditPlayerRole;
				int lives = role.Respawn.GetRespawnCount();

				if (!init && lives != savedNumLives)
				{
					return false;
				}

				if (!init && role.DeathPenalty != savedDeathPenalty)
				{
					return false;
				}

				savedNumLives = lives;
				savedDeathPenalty = role.DeathPenalty;
				init = false;
			}

			return true;
		}
	}
}
