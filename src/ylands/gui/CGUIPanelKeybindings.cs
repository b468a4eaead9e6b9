/*
 * Builds a scrollable list of keybinding rows for the selected category tab and manages editing,
 * confirming, reverting and resetting those bindings. Each visible ActionTrigger of the tab gets
 * one YGUIKeybindEntry that reads and edits EditedBindings. So Init must set EditedBindings before
 * entries are built. m_Changed picks which button pair is shown: Done/Reset while nothing is
 * pending, Confirm/Revert once OnBindingsChanged fires. Controller navigation links each row's two
 * control buttons to the rows above and below. The PositionCheck coroutine relinks the bottom
 * buttons and the tabs to whichever rows are currently on screen. It also scrolls the list when
 * the selected control nears an edge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ylands;

namespace ylands.gui
{
	public class CGUIPanelKeybindings : CGUIPanel
	{
		public GameObject m_ScrollRectContent;
		/// <summary>
		/// Instantiation source for rows, filled lazily from m_KeybindingEntryTemplate on the first
		/// row built.
		/// </summary>
		private GameObject keybingPrefabGo;
		public Button m_ButtonDone;
		public Button m_ButtonReset;
		public Button m_ButtonConfirm;
		public Button m_ButtonRevert;
		public BindingsBase EditedBindings;
		public GameObject m_KeybindingEntryTemplate;
		public KeybindCategory[] m_TabCategories;
		public Image[] m_TabsBcg;
		public Text[] m_TabsText;
		public Color m_TabBcgColorActive;
		public Color m_TabBcgColorNonactive;
		public Color m_TabTextColorActive;
		public Color m_TabTextColorNonactive;
		public Scrollbar m_Scrollbar;
		public ScrollRect m_ScrollRect;
		private RectTransform m_SelectedRectTransform;
		public RectTransform m_RectTransform;
		public RectTransform m_ContentRectTransform;
		private int m_ActiveTab;
		/// <summary>
		/// Triggers of the active tab, in the order given by KeybindCategoryMembers; m_NamesList
		/// holds their display names at the same indexes.
		/// </summary>
		private ActionTrigger[] m_ActionTriggers;
		private bool m_NewBindingIsPrimary;
		private YGUIKeybindEntry m_NewBindingEntry;
		public List<YGUIKeybindEntry> m_Entries = new List<YGUIKeybindEntry>();
		private List<string> m_NamesList = new List<string>();
		/// <summary>
		/// Triggers listed here never get a row, so they can't be rebound from this panel.
		/// </summary>
		private ActionTrigger[] m_HidedTriggers = new ActionTrigger[]
		{
			ActionTrigger._OBSOLETE_LOOT,
			ActionTrigger.CONFIG_PANEL,
			ActionTrigger.FLYMODE_STYLE_TOGGLE,
			ActionTrigger.QUICKSAVE,
			ActionTrigger.RESPAWN,
			ActionTrigger.EDITOR_TOGGLE_CAMERA_ROTATION
		};
		/// <summary>
		/// True while there are edits that have been neither confirmed nor reverted. It is kept
		/// across tab switches, so Confirm/Revert stay visible after changing tabs.
		/// </summary>
		private bool m_Changed;

		protected override bool FirstTimeInit()
		{
			if (!base.FirstTimeInit())
			{
				return false;
			}
			PopulateKeybindings();
			ShowDefaultButtons();
			return true;
		}

	    /// <summary>
	    /// EditedBindings is assigned first because row creation in FirstTimeInit reads bindings
	    /// from it. Every existing row is then re-synced, so rows built earlier also pick up the
	    /// new bindings.
	    /// </summary>
	    public void Init(BindingsBase bindingBase)
		{
			EditedBindings = bindingBase;
			FirstTimeInit();
			foreach (YGUIKeybindEntry current in this.m_Entries)
			{
				current.AdjustToEditedBindings();
			}
			this.RefreshTabs();
		}

		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			if (open)
			{
				StartCoroutine("PositionCheck");
			}
			else
			{
				StopCoroutine("PositionCheck");
			}
			this.enabled = false;
		}

		/// <summary>
		/// Rebuilds all rows for m_ActiveTab. Names are collected for every trigger, hidden ones
		/// included, so m_NamesList[j] always matches m_ActionTriggers[j]. m_Entries skips hidden
		/// triggers, so its indexes can be smaller than the trigger indexes.
		/// </summary>
		private void PopulateKeybindings()
		{
			DestroyEntries();
			m_ActionTriggers = KeybindCategoryMembers.GetMembers()[m_TabCategories[m_ActiveTab]];
			m_NamesList.Clear();
			ActionTrigger[] actionTriggers = this.m_ActionTriggers;
			for (int i = 0; i < actionTriggers.Length; i++)
			{
				ActionTrigger actionTrigger = actionTriggers[i];
				this.m_NamesList.Add(CTools.BeautifyEnumName(actionTrigger.ToString()));
			}
			for (int j = 0; j < this.m_ActionTriggers.Length; j++)
			{
				this.CreateKeybindingEntry(j);
			}
			// Navigation is linked only after every row exists, because each row links to its
			// neighbours in m_Entries.
			RefreshNavigation();
			// Resets the scrollbar value to 1, so each freshly built tab starts from the same
			// scroll position.
			m_Scrollbar.value = 1f;
		}

		private void RefreshNavigation()
		{
			for (int i = 0; i < m_Entries.Count; i++)
			{
				SetNavigation(i);
			}
		}

		/// <summary>
		/// Remembers which row and which of its two slots (primary or secondary) is being rebound;
		/// EntryRemapped and EntryRemappedIsPrimary expose them. The change panel is reached
		/// through the scene's "SceneManager" object when g.IsInStarterScene is true, and through
		/// g.Menu otherwise.
		/// </summary>
		public void InitKeybindChange(YGUIKeybindEntry entry, bool isPrimary)
		{
			m_NewBindingIsPrimary = isPrimary;
			m_NewBindingEntry = entry;
			if (g.IsInStarterScene)
			{
				g.PanelManager.ShowPanel(GameObject.Find("SceneManager").GetComponent<CStarterScene>().ConfigPanels.ConfigPanelKeybindsChange);
				return;
			}
			g.Menu.EnablePanelKeybingingsChange(true);
		}

		private void CreateKeybindingEntry(int idx)
		{
			if (Enumerable.Contains<ActionTrigger>(m_HidedTriggers, m_ActionTriggers[idx]))
			{
				return;
			}
			if (!keybingPrefabGo)
			{
				keybingPrefabGo = m_KeybindingEntryTemplate;
			}
			GameObject entryGO = Instantiate(keybingPrefabGo);
			entryGO.SetActive(true);
			entryGO.transform.SetParent(m_ScrollRectContent.transform, false);
			YGUIKeybindEntry keybindEntry = entryGO.GetComponent<YGUIKeybindEntry>();
			keybindEntry.Init(this, m_NamesList[idx], EditedBindings.Get(m_ActionTriggers[idx]), m_ActionTriggers[idx]);
			m_Entries.Add(keybindEntry);
		}

		/// <summary>
		/// Links row idx in m_Entries to its neighbours. The first row points up to the tab
		/// controls at indexes 3 and 4 of m_TabsChangedViaRBLB. The last row points down to Done if
		/// it is active, otherwise to Confirm. That is why navigation must be refreshed after the
		/// button pair changes.
		/// </summary>
		private void SetNavigation(int idx)
		{
			GameObject aboveLeft = null;
			GameObject aboveRight = null;
			GameObject belowLeft = null;
			GameObject belowRight = null;
			if (idx > 0)
			{
				aboveLeft = GetLeftButton(m_Entries[idx - 1].gameObject);
				aboveRight = GetRightButton(m_Entries[idx - 1].gameObject);
			}
			else
			{
				aboveLeft = m_TabsChangedViaRBLB[3].gameObject;
				aboveRight = m_TabsChangedViaRBLB[4].gameObject;
			}
			if (idx < m_Entries.Count - 1)
			{
				belowLeft = GetLeftButton(m_Entries[idx + 1].gameObject);
				belowRight = GetRightButton(m_Entries[idx + 1].gameObject);
			}
			else if (m_ButtonDone.gameObject.activeInHierarchy)
			{
				belowLeft = m_ButtonDone.gameObject;
				belowRight = m_ButtonDone.gameObject;
			}
			else
			{
				belowLeft = m_ButtonConfirm.gameObject;
				belowRight = m_ButtonConfirm.gameObject;
			}
			// The left button gets no left neighbour and leads right to its own row's right
			// button; the right button mirrors this.
			YGuiUtility.SetNavigation(GetLeftButton(m_Entries[idx].gameObject), (GameObject)null, GetRightButton(m_Entries[idx].gameObject), aboveLeft, belowLeft);
			YGuiUtility.SetNavigation(GetRightButton(m_Entries[idx].gameObject), GetLeftButton(m_Entries[idx].gameObject), (GameObject)null, aboveRight, belowRight);
		}

		/// <summary>
		/// Moves selection to whichever bottom button of the pair is currently shown.
		/// </summary>
		protected override void OnPlayerMovedScrollbar()
		{
			if (m_ButtonDone.gameObject.activeInHierarchy)
			{
				EventSystem.current.SetSelectedGameObject(m_ButtonDone.gameObject);
				return;
			}
			EventSystem.current.SetSelectedGameObject(m_ButtonConfirm.gameObject);
		}

		/// <summary>
		/// Runs while the panel is open. It first waits one frame, then relinks navigation, and
		/// then loops once per frame until stopped in OnOpenOrClose.
		/// </summary>
		private IEnumerator PositionCheck()
		{
			yield return null;
			RefreshNavigation();
			while (true)
			{
				yield return null;
				GameObject lowestButtonEntryGO = GetLowestVisibeButtonEntryGO();
				GameObject highestButtonEntryGO = GetHighestVisibeButtonEntryGO();
				if (lowestButtonEntryGO != null)
				{
					// Bottom buttons lead up to the lowest row currently above the visibility
					// limit, so up never lands on a row scrolled out of view.
					YGuiUtility.SetNavigation(m_ButtonDone.gameObject, GetRightButton(lowestButtonEntryGO), UnityEngine.Vector2.up, true);
					YGuiUtility.SetNavigation(m_ButtonReset.gameObject, GetLeftButton(lowestButtonEntryGO), UnityEngine.Vector2.up, true);
					YGuiUtility.SetNavigation(m_ButtonConfirm.gameObject, GetRightButton(lowestButtonEntryGO), UnityEngine.Vector2.up, true);
					YGuiUtility.SetNavigation(m_ButtonRevert.gameObject, GetLeftButton(lowestButtonEntryGO), UnityEngine.Vector2.up, true);
				}
				// Tab controls below index 4 lead down to the top visible row's left button, the
				// rest to its right button. Nothing is relinked when no row is visible.
				for (int i = 0; highestButtonEntryGO != null && i < m_TabsChangedViaRBLB.Length; i++)
				{
					if (i < 4)
					{
						YGuiUtility.SetNavigation(m_TabsChangedViaRBLB[i].gameObject, GetLeftButton(highestButtonEntryGO), UnityEngine.Vector2.down, true);
					}
					else
					{
						YGuiUtility.SetNavigation(m_TabsChangedViaRBLB[i].gameObject, GetRightButton(highestButtonEntryGO), UnityEngine.Vector2.down, true);
					}
				}
				GameObject selectedGO = EventSystem.current.currentSelectedGameObject;
				if (!(selectedGO == null))
				{
					// Only row controls are matched, whose names contain "Ctrl" (see
					// GetLeftButton/GetRightButton).
					if (selectedGO.name.Contains("Ctrl"))
					{
						Transform itemTr = EventSystem.current.currentSelectedGameObject.transform;
						// Nudges the scroll by deltaTime*2 per frame while the selected control
						// lies beyond these world-space y limits. At 60 fps that is about 0.033
						// per frame, so a full 0-to-1 sweep takes roughly half a second.
						// Scrollbar.value itself stays clamped to 0..1.
						if (itemTr.position.y > 5.2f)
						{
							m_Scrollbar.value += UnityEngine.Time.deltaTime * 2f;
						}
						else if (itemTr.position.y < 0.2f)
						{
							m_Scrollbar.value -= UnityEngine.Time.deltaTime * 2f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the row with the smallest world y that is still above -0.2. It returns null when
		/// m_Entries is empty or every row is below that limit.
		/// </summary>
		private GameObject GetLowestVisibeButtonEntryGO()
		{
			GameObject result = null;
			float lowestY = 999f;
			for (int i = 0; i < m_Entries.Count; i++)
			{
				float y = m_Entries[i].transform.position.y;
				if (y < lowestY && y > -0.2f)
				{
					lowestY = y;
					result = m_Entries[i].gameObject;
				}
			}
			return result;
		}

		/// <summary>
		/// Finds the row with the largest world y that is still below 5.4, or null if none
		/// qualifies.
		/// </summary>
		private GameObject GetHighestVisibeButtonEntryGO()
		{
			GameObject result = null;
			float highestY = -999f;
			for (int i = 0; i < m_Entries.Count; i++)
			{
				float y = m_Entries[i].transform.position.y;
				if (y > highestY && y < 5.4f)
				{
					highestY = y;
					result = m_Entries[i].gameObject;
				}
			}
			return result;
		}

		/// <summary>
		/// Every row prefab must have children named "Button Ctrl 1" and "Button Ctrl 2". If one is
		/// missing, FindChild returns null and the .gameObject access throws.
		/// </summary>
		private GameObject GetLeftButton(GameObject entryGO)
		{
			return entryGO.transform.FindChild("Button Ctrl 1").gameObject;
		}

		private GameObject GetRightButton(GameObject entryGO)
		{
			return entryGO.transform.FindChild("Button Ctrl 2").gameObject;
		}

		private void RefreshEntries()
		{
			foreach (YGUIKeybindEntry current in m_Entries)
			{
				current.Refresh();
			}
		}

		private void RevertValues()
		{
			foreach (YGUIKeybindEntry current in m_Entries)
			{
				current.RevertToDefault();
			}
			OnBindingsReverted();
		}

		private void SetCurrValuesAsDefault()
		{
			foreach (YGUIKeybindEntry current in m_Entries)
			{
				current.SetCurrBindsAsDefault();
			}
		}

		/// <summary>
		/// Reloads bindings from preferences and saves them back. Each row then reverts to the
		/// default it stored at the last confirm, and the rows are redrawn.
		/// </summary>
		public void OnRevert()
		{
			EditedBindings.ReloadFromPreferences();
			EditedBindings.Save();
			RevertValues();
			RefreshEntries();
		}

		/// <summary>
		/// Resets the bindings to game defaults and makes every row show them, then returns to the
		/// Done/Reset state.
		/// </summary>
		public void OnDefault()
		{
			EditedBindings.ResetToDefault();
			foreach (YGUIKeybindEntry current in m_Entries)
			{
				current.RevertToGameDefault();
			}
			OnBindingsReverted();
		}

		private void DestroyEntries()
		{
			foreach (YGUIKeybindEntry current in m_Entries)
			{
				UnityEngine.Object.Destroy(current.gameObject);
			}
			m_Entries.Clear();
		}

		/// <summary>
		/// Stores each row's current bindings as its default first, so a later OnRevert returns to
		/// these values; then saves.
		/// </summary>
		public void OnConfirmed()
		{
			SetCurrValuesAsDefault();
			EditedBindings.Save();
			m_Changed = false;
			this.ShowDefaultButtons();
		}

		/// <summary>
		/// Shows Done/Reset and selects Done. RefreshNavigation runs last because the last row's
		/// down link depends on which button is active.
		/// </summary>
		private void ShowDefaultButtons()
		{
			m_Changed = false;
			m_ButtonDone.gameObject.SetActive(true);
			m_ButtonReset.gameObject.SetActive(true);
			m_ButtonConfirm.gameObject.SetActive(false);
			m_ButtonRevert.gameObject.SetActive(false);
			EventSystem.current.SetSelectedGameObject(m_ButtonDone.gameObject, (BaseEventData)null);
			RefreshNavigation();
		}

		private void OnBindingsReverted()
		{
			m_Changed = false;
			m_ButtonDone.gameObject.SetActive(true);
			m_ButtonReset.gameObject.SetActive(true);
			m_ButtonConfirm.gameObject.SetActive(false);
			m_ButtonRevert.gameObject.SetActive(false);
			EventSystem.current.SetSelectedGameObject(m_ButtonDone.gameObject, (BaseEventData)null);
			RefreshNavigation();
		}

		/// <summary>
		/// The early return keeps repeated edits from re-selecting Confirm and relinking navigation
		/// on every change.
		/// </summary>
		public void OnBindingsChanged()
		{
			if (m_Changed)
			{
				return;
			}
			m_Changed = true;
			m_ButtonDone.gameObject.SetActive(false);
			m_ButtonReset.gameObject.SetActive(false);
			m_ButtonConfirm.gameObject.SetActive(true);
			m_ButtonRevert.gameObject.SetActive(true);
			EventSystem.current.SetSelectedGameObject(m_ButtonConfirm.gameObject, (BaseEventData)null);
			RefreshNavigation();
		}

		public void OnDone()
		{
			g.PanelManager.GoBackInPanelSuccession();
			Analytics.ReportOptions("Controls", "TODO");
		}

		public YGUIKeybindEntry EntryRemapped
		{
			get
			{
				return this.m_NewBindingEntry;
			}
		}

		public bool EntryRemappedIsPrimary
		{
			get
			{
				return this.m_NewBindingIsPrimary;
			}
		}

		/// <summary>
		/// Switches tab and rebuilds its rows. The default buttons are restored only when no edit
		/// is pending, otherwise Confirm/Revert stay.
		/// </summary>
		public void OnTabSected(int tabIdx)
		{
			YGUICanvas.OnGUIElementClicked();
			m_ActiveTab = tabIdx;
			CurrentActiveTabIdx = tabIdx;
			RefreshTabs();
			PopulateKeybindings();
			if (!m_Changed)
			{
				ShowDefaultButtons();
			}
		}

		/// <summary>
		/// Relies on m_TabsText and m_TabCategories being at least as long as m_TabsBcg, since all
		/// three share the index i.
		/// </summary>
		private void RefreshTabs()
		{
			for (int i = 0; i < this.m_TabsBcg.Length; i++)
			{
				m_TabsText[i].text = KeybindCategoryMembers.GetCategoryNameLocalized(m_TabCategories[i]);
				m_TabsBcg[i].color = ((i != m_ActiveTab) ? m_TabBcgColorNonactive : m_TabBcgColorActive);
				m_TabsText[i].color = ((i != m_ActiveTab) ? m_TabTextColorNonactive : m_TabTextColorActive);
			}
		}
	}
}
