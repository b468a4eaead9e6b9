/*
 * Builds a scrollable list of yland save entries for a panel, grouped under favorite, recent and
 * other dividers, and tracks which entry is selected. Opening the panel loads the entry and
 * divider prefabs, clears the selection GameObject and calls PopulateYlandList.
 * PopulateYlandListCoro filters and sorts the saves with SeparateYlandList, then stacks dividers
 * and entries downward one per frame. m_EntryListUsedWidth is the shared running vertical offset:
 * ClearYlandList resets it, each created item adds its height, and RefreshScrollRectContentHeight
 * turns it into the content height. Selecting an entry stores its id and data, then rebuilds the
 * list so the matching entry is recreated as the selected one.
 */
using Base.Assets;
using static ylands.gui.g;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ylands.mp;
using ylands.persistence;

namespace ylands.gui
{
	/// <summary>
	/// The base PopulateYlandList only clears the list. Entries are filled in through
	/// PopulateYlandListCoro, which must be started with the settings to show.
	/// </summary>
	public class CGUIPanelGeneralYlandList : CGUIPanel
	{
		public enum EGameSourceType
		{
			Local,
			Friends,
			Internet
		}

		public Scrollbar m_Scrollbar;

		public GameObject m_ListContent;

		public Button m_SourceLocalButton;

		public Button m_SourceInternetButton;

		public Button m_SourceFriendsButton;

		public CGUISelectedEntryInfo m_SelectionInfo;

		public InputField m_FilterInputField;

		public CStarterScene m_SceneManager;

		public Button m_LoadSelectedButton;

		protected const float DBL_CLICK_DELAY = 0.3f;

		protected const int RECENT_ENTRIES_COUNT = 5;

		/// <summary>
		/// Resource paths are loaded through AssetManager on the first open. An empty detail path
		/// sets m_NoDetailForSelected, so selected entries then use the plain prefab.
		/// </summary>
		protected string m_YlandListEntryResPrefab = "Prefabs/GUI/YlandListButton";

		protected string m_YlandListEntryResDetailPrefab = "Prefabs/GUI/YlandListButtonDetails";

		protected string m_YlandListEntryResDividerPrefab = "Prefabs/GUI/YlandListDivider";

		protected EGameSourceType m_CurrGameSourceType;

		protected List<GameObject> m_ListEntries = new List<GameObject>();

		protected List<GameObject> m_ListDividers = new List<GameObject>();

		protected GameObject m_SelectedEntryGO;

		protected GameObject m_YlandEntryPrefab;

		protected GameObject m_YlandEntryDetailPrefab;

		protected GameObject m_YlandEntryDividerPrefab;

		/// <summary>
		/// Kept across list rebuilds so a rebuilt list can mark the same entry again.
		/// ClearSelectedEntry resets it when the panel closes.
		/// </summary>
		protected object m_LastSelectedEntryId;

		protected SessionInfo m_SelectedSession;

		protected YlandSettings m_SelectedEntrySettings;

		protected ScenarioSettings m_SelectedScenario;

		/// <summary>
		/// Running vertical offset in layout units: the summed heights of the entries and dividers
		/// created since the last clear. The next item is placed at minus this value.
		/// </summary>
		protected int m_EntryListUsedWidth;

		protected float m_LastTimeSelected;

		protected string m_FilterStr = string.Empty;

		/// <summary>
		/// Set when no detail prefab path is given. _CreateEntry then uses the plain entry prefab
		/// even for the selected entry.
		/// </summary>
		protected bool m_NoDetailForSelected;

		public override GameObject SelectedEntryGO
		{
			get
			{
				return this.m_SelectedEntryGO;
			}
		}

		/// <summary>
		/// Asks the save manager for the most recent live save on every read; nothing is cached
		/// here.
		/// </summary>
		private YlandSettings MostRecentSettings
		{
			get
			{
				YSaveManager instance = YSaveManager.Instance;
				return instance.GetMostRecentLiveSave();
			}
		}

		/// <summary>
		/// The listener lambda ignores the submitted string and passes the filter field itself to
		/// OnInputFieldEditStop.
		/// </summary>
		protected override bool FirstTimeInit()
		{
			if (!base.FirstTimeInit())
			{
				return false;
			}
			if (this.m_FilterInputField != null)
			{
				this.m_FilterInputField.onEndEdit.AddListener(delegate(string a)
				{
					this.OnInputFieldEditStop(this.m_FilterInputField);
				});
			}
			return true;
		}

		/// <summary>
		/// The component's enabled flag follows the open state. On close, only the remembered
		/// selection id is cleared, so the next open starts with nothing marked.
		/// </summary>
		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			base.enabled = open;
			if (open)
			{
				this.FirstTimeInit();
				base.StartCoroutine(this.UpdateCor());
				// Prefabs load only while the entry prefab is missing. If that load fails, the
				// error is logged and the load is tried again on the next open.
				if (!this.m_YlandEntryPrefab)
				{
					this.m_YlandEntryPrefab = (AssetManager.Instance.Load(this.m_YlandListEntryResPrefab) as GameObject);
					if (!string.IsNullOrEmpty(this.m_YlandListEntryResDetailPrefab))
					{
						this.m_YlandEntryDetailPrefab = (AssetManager.Instance.Load(this.m_YlandListEntryResDetailPrefab) as GameObject);
					}
					else
					{
						this.m_NoDetailForSelected = true;
					}
					this.m_YlandEntryDividerPrefab = (AssetManager.Instance.Load(this.m_YlandListEntryResDividerPrefab) as GameObject);
					if (!this.m_YlandEntryPrefab)
					{
						UnityEngine.Debug.LogError("Can't locate yland list entry prefab");
					}
				}
				// UnselectEntry keeps m_LastSelectedEntryId, so the rebuild that follows can still
				// recreate the remembered entry as selected.
				this.UnselectEntry();
				this.PopulateYlandList();
				this.RefreshSourceButtonsVisual();
			}
			else
			{
				this.ClearSelectedEntry();
			}
		}

		/// <summary>
		/// Polls every frame. Delete opens the delete confirmation only when an entry GameObject is
		/// selected, and the load button state is refreshed each frame.
		/// </summary>
		private IEnumerator UpdateCor()
		{
			while (true)
			{
				if (this.m_SelectedEntryGO && Input.GetKeyDown(KeyCode.Delete))
				{
					this.OnDeleteClicked();
				}
				this.RefreshButtonsStates();
				yield return null;
			}
		}

		protected virtual void PopulateYlandList()
		{
			this.ClearYlandList();
		}

		public void RefreshList()
		{
			this.PopulateYlandList();
		}

		public virtual void ClearSelectedEntry()
		{
			this.m_LastSelectedEntryId = null;
		}

		/// <summary>
		/// Waits for the end of the frame before building. By then, objects passed to
		/// Object.Destroy in ClearYlandList have been removed. After that it yields once per
		/// created entry, so a list of N entries takes N more frames to fill.
		/// </summary>
		protected IEnumerator PopulateYlandListCoro(List<YlandSettings> allYlands)
		{
			yield return YieldersUtil.EndOfFrame;
			List<YlandSettings> favoritesList = new List<YlandSettings>();
			List<YlandSettings> recentsList = new List<YlandSettings>();
			List<YlandSettings> restList = new List<YlandSettings>();
			LanguageManager lngMngr = LanguageManager.Instance;
			int lines = 0;
			this.SeparateYlandList(allYlands, out favoritesList, out recentsList, out restList);
			if (favoritesList.Count > 0)
			{
				this.CreateDivider(lngMngr.GetTextValue("starter.ylandsList.segment.favorites", false), this.m_ListContent);
				for (int i = 0; i < favoritesList.Count; i++)
				{
					// idx restarts at 0 in each segment. Entry names such as "000" can therefore
					// repeat across favorites, recents and others.
					this.CreateEntry(favoritesList[i], i, this.m_ListEntries, this.m_ListContent);
					yield return YieldersUtil.EndOfFrame;
				}
				lines += favoritesList.Count + 1;
			}
			if (recentsList.Count > 0)
			{
				this.CreateDivider(lngMngr.GetTextValue("starter.ylandsList.segment.recent", false), this.m_ListContent);
				for (int i = 0; i < recentsList.Count; i++)
				{
					this.CreateEntry(recentsList[i], i, this.m_ListEntries, this.m_ListContent);
					yield return YieldersUtil.EndOfFrame;
				}
				lines += recentsList.Count + 1;
			}
			if (restList.Count > 0)
			{
				this.CreateDivider(lngMngr.GetTextValue("starter.ylandsList.segment.other", false), this.m_ListContent);
				for (int i = 0; i < restList.Count; i++)
				{
					this.CreateEntry(restList[i], i, this.m_ListEntries, this.m_ListContent);
					yield return YieldersUtil.EndOfFrame;
				}
				lines += restList.Count + 1;
			}
			// The content height is set once, after all segments are built. Example: two dividers
			// 30 high and five entries 40 high give 260.
			this.RefreshScrollRectContentHeight();
			this.RefreshButtonsStates();
		}

		private void SetContentHeight(int lineCount)
		{
			RectTransform contentRect = this.m_ListContent.GetComponent<RectTransform>();
			contentRect.sizeDelta = new UnityEngine.Vector2(contentRect.sizeDelta.x, (float)this.m_EntryListUsedWidth);
		}

		/// <summary>
		/// Resets the offset to 0 before destroying, so the next entries start at the top. Entries
		/// and dividers are kept in separate lists and both are emptied.
		/// </summary>
		protected void ClearYlandList()
		{
			this.m_EntryListUsedWidth = 0;
			using (List<GameObject>.Enumerator enumerator = this.m_ListEntries.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GameObject current = enumerator.Current;
					UnityEngine.Object.Destroy(current);
				}
			}
			this.m_ListEntries.Clear();
			this.ClearDividers();
		}

		private void SetGameSourceType(EGameSourceType gameSourceType)
		{
			UnityEngine.Debug.LogError("unused");
		}

		/// <summary>
		/// Keeps the current width and sets the height to the accumulated offset of all items
		/// created since the last clear.
		/// </summary>
		protected void RefreshScrollRectContentHeight()
		{
			RectTransform contentRect = this.m_ListContent.GetComponent<RectTransform>();
			contentRect.sizeDelta = new UnityEngine.Vector2(contentRect.sizeDelta.x, (float)this.m_EntryListUsedWidth);
		}

		protected void CreateEntry(ScenarioSettings entry, int idx, List<GameObject> contentList, GameObject contentGO)
		{
			// m_LastSelectedEntryId is typed object, so == here is a reference comparison and
			// matches only the same instance.
			bool isSelected = entry == this.m_LastSelectedEntryId;
			CGUIYlandSelectionItem entryScr = this._CreateEntry(idx, contentList, contentGO, isSelected);
			entryScr.Init(entry, idx, this, isSelected);
		}

		protected void CreateEntry(YlandSettings entry, int idx, List<GameObject> contentList, GameObject contentGO)
		{
			bool isSelected = entry == this.m_LastSelectedEntryId;
			CGUIYlandSelectionItem entryScr = this._CreateEntry(idx, contentList, contentGO, isSelected);
			entryScr.Init(entry, idx, this, isSelected);
		}

		protected void CreateEntry(SessionInfo session, int idx, List<GameObject> contentList, GameObject contentGO)
		{
			SessionDescriptorToken descr = session.Descriptor;
			// Session ids are matched with object.Equals, which compares by value, not by
			// reference. A match also records the session as the selected one.
			bool isSelected = object.Equals(session.Descriptor.SessionId, this.m_LastSelectedEntryId);
			CGUIYlandSelectionItem entryScr = this._CreateEntry(idx, contentList, contentGO, isSelected);
			entryScr.Init(session, idx, this, isSelected);
			if (isSelected)
			{
				this.m_SelectedSession = session;
			}
		}

		/// <summary>
		/// The selected entry gets the detail prefab unless m_NoDetailForSelected is set. Each
		/// entry sits at the current offset, which then grows by the entry's sizeDelta.y. Example:
		/// heights 40 then 60 put the entries at 0 and -40 and leave the offset at 100.
		/// </summary>
		private CGUIYlandSelectionItem _CreateEntry(int idx, List<GameObject> contentList, GameObject contentGO, bool isSelected)
		{
			GameObject entryGO = UnityEngine.Object.Instantiate((isSelected && !this.m_NoDetailForSelected) ? this.m_YlandEntryDetailPrefab : this.m_YlandEntryPrefab);
			CGUIYlandSelectionItem item = entryGO.GetComponent<CGUIYlandSelectionItem>();
			entryGO.transform.SetParent(contentGO.transform, false);
			entryGO.transform.localScale = UnityEngine.Vector3.one;
			RectTransform entryRect = entryGO.GetComponent<RectTransform>();
			entryRect.anchoredPosition3D = new UnityEngine.Vector3(0f, -(float)this.m_EntryListUsedWidth, 0f);
			this.m_EntryListUsedWidth += (int)entryRect.sizeDelta.y;
			// Names are the index padded to three digits, so 7 becomes "007".
			entryGO.name = idx.ToString("D3");
			contentList.Add(entryGO);
			if (isSelected)
			{
				this.m_SelectedEntryGO = entryGO;
			}
			return item;
		}

		/// <summary>
		/// Hides the info panel and drops the selection GameObject. The stored id and settings
		/// stay, so a rebuild can mark the entry again.
		/// </summary>
		private void UnselectEntry()
		{
			if (this.m_SelectionInfo != null)
			{
				this.m_SelectionInfo.Hide();
			}
			this.m_SelectedEntryGO = null;
		}

		/// <summary>
		/// Selects the first item whose selection id equals the given one, using object.Equals. If
		/// none matches and the list is not empty, it selects index 0 instead.
		/// </summary>
		private void SelectEntryBySelectionId(List<GameObject> list, object selectionid)
		{
			CGUIYlandSelectionItem firstItem = null;
			CGUIYlandSelectionItem item = null;
			foreach (GameObject current in list)
			{
				item = current.GetComponent<CGUIYlandSelectionItem>();
				if (firstItem == null)
				{
					firstItem = item;
				}
				if (object.Equals(item.GetEntrySelectionId(), selectionid))
				{
					this.SetSelectedEntry(item);
					return;
				}
			}
			if (list.Count > 0)
			{
				this.SelectEntryByIdx(0);
			}
		}

		/// <summary>
		/// The clamp runs before the empty check. With no entries the range is 0 to -1, and the
		/// early return keeps the list from being indexed.
		/// </summary>
		private void SelectEntryByIdx(int newEntryIdx)
		{
			newEntryIdx = this.ClampIdx(newEntryIdx);
			if (this.m_ListEntries.Count == 0)
			{
				return;
			}
			CGUIYlandSelectionItem item = this.m_ListEntries[newEntryIdx].GetComponent<CGUIYlandSelectionItem>();
			this.SetSelectedEntry(item.m_Settings, item.m_Session, this.m_ListEntries[newEntryIdx], null);
			// Scroll position is measured from the top, so index 0 maps to 1 and higher indices
			// move down. The divisor is Count - 2, at least 1, so two entries do not divide by zero.
			this.m_Scrollbar.value = 1f - (float)newEntryIdx / (float)Mathf.Max(this.m_ListEntries.Count - 2, 1);
		}

		/// <summary>
		/// Re-selects the entry with the remembered id, or the first entry if that id is no longer
		/// in the list.
		/// </summary>
		private void SelectActiveSlotLastStoredEntry()
		{
			this.SelectEntryBySelectionId(this.m_ListEntries, this.m_LastSelectedEntryId);
		}

		/// <summary>
		/// Highlights the entry and makes it the selection GameObject. The stored id, settings and
		/// session are not changed.
		/// </summary>
		protected void Highlight(GameObject entryGO, bool delayed = true)
		{
			entryGO.GetComponent<CGUIYlandSelectionItem>().Highlight(true, true);
			this.m_SelectedEntryGO = entryGO;
		}

		/// <summary>
		/// Steps to the lower index. With no selection the index is -1, so -2 is clamped to 0. At
		/// index 0 it stays at 0.
		/// </summary>
		public void SelectNextEntry(int listId)
		{
			int idx = this.GetCurrEntryIdx() - 1;
			this.SelectEntryByIdx(idx);
		}

		/// <summary>
		/// Steps to the higher index. With no selection, -1 + 1 selects index 0. At the last index
		/// the clamp keeps it there.
		/// </summary>
		public void SelectPrevEntry(int listId)
		{
			int idx = this.GetCurrEntryIdx() + 1;
			this.SelectEntryByIdx(idx);
		}

		private void UnHighlightCurrent()
		{
			if (this.m_SelectedEntryGO)
			{
				this.m_SelectedEntryGO.GetComponent<CGUIYlandSelectionItem>().Highlight(false, false);
			}
			this.m_SelectedEntryGO = null;
		}

		/// <summary>
		/// Copies the id, settings, session and scenario from the item before rebuilding the list.
		/// In the base PopulateYlandList the old entry objects are destroyed, and _CreateEntry
		/// reassigns m_SelectedEntryGO when an entry matches the stored id.
		/// </summary>
		public void SetSelectedEntry(CGUIYlandSelectionItem item)
		{
			this.UnHighlightCurrent();
			this.m_SelectedEntryGO = item.gameObject;
			this.m_LastSelectedEntryId = item.GetEntrySelectionId();
			this.m_SelectedEntrySettings = item.m_Settings;
			this.m_SelectedSession = item.m_Session;
			this.m_SelectedScenario = item.m_Scenario;
			this.m_LastTimeSelected = Time.time;
			this.PopulateYlandList();
		}

		/// <summary>
		/// The load button is interactable when an entry GameObject or a session is selected.
		/// Unity's null check also treats a destroyed GameObject as null.
		/// </summary>
		protected virtual void RefreshButtonsStates()
		{
			if (this.m_LoadSelectedButton)
			{
				this.m_LoadSelectedButton.interactable = (this.m_SelectedEntryGO != null || this.m_SelectedSession != null);
			}
		}

		/// <summary>
		/// Joins the yland name and host username with an underscore, so name A and host B give
		/// "A_B".
		/// </summary>
		private string SessionIdentifierStr(SessionDescriptorToken token)
		{
			return token.YlandName + "_" + token.HostUsername;
		}

		/// <summary>
		/// The divider prefab needs a child named "Text" with a Text component. Dividers advance
		/// the shared offset the same way entries do, and are tracked apart so ClearDividers can
		/// destroy them.
		/// </summary>
		protected GameObject CreateDivider(string text, GameObject contentGO)
		{
			GameObject dividerGO = UnityEngine.Object.Instantiate(this.m_YlandEntryDividerPrefab);
			Text label = dividerGO.transform.FindChild("Text").GetComponent<Text>();
			label.text = text;
			dividerGO.transform.SetParent(contentGO.transform, false);
			dividerGO.transform.localScale = UnityEngine.Vector3.one;
			RectTransform dividerRect = dividerGO.GetComponent<RectTransform>();
			dividerRect.anchoredPosition3D = new UnityEngine.Vector3(0f, -(float)this.m_EntryListUsedWidth, 0f);
			this.m_EntryListUsedWidth += (int)dividerRect.sizeDelta.y;
			this.m_ListDividers.Add(dividerGO);
			return dividerGO;
		}

		protected void ClearDividers()
		{
			using (List<GameObject>.Enumerator enumerator = this.m_ListDividers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GameObject current = enumerator.Current;
					UnityEngine.Object.Destroy(current);
				}
			}
			this.m_ListDividers.Clear();
		}

		/// <summary>
		/// The name of the following entry is read before the save is deleted and the list rebuilt.
		/// An empty name, when one entry or none is listed or the last entry is selected, leads to
		/// UnlockAnySelection(false).
		/// </summary>
		public void OnSelEntryDelete()
		{
			string followingEntryName = this.GetFollowingEntryName();
			YSaveManager.Instance.DeleteSave(this.m_SelectedEntrySettings);
			this.UnselectEntry();
			if (string.IsNullOrEmpty(followingEntryName))
			{
				YGUIPanelButton.UnlockAnySelection(false);
			}
			this.PopulateYlandList();
			this.SelectActiveSlotLastStoredEntry();
		}

		/// <summary>
		/// Hands the selected settings to the scene manager as the yland to modify, then opens the
		/// creation panel.
		/// </summary>
		public void OnSelEntryModify()
		{
			this.m_SceneManager.YlandToModify = this.m_SelectedEntrySettings;
			YGUIPanelButton.UnlockAnySelection(true);
			PanelManager.ShowPanel(this.m_SceneManager.m_PanelYlandCreation);
		}

		public void OnSelEntryDuplicate()
		{
		}

		/// <summary>
		/// Creates a scenario from the selected save; this method does not refresh the list.
		/// </summary>
		public void OnSelEntryCreateScenario()
		{
			YSaveManager.Instance.CreateScenarioFromSave(this.m_SelectedEntrySettings);
		}

		/// <summary>
		/// Starts Windows Explorer with /select so the save path is highlighted in its folder.
		/// Nothing happens when the save manager returns no location.
		/// </summary>
		public void OnSelEntryShare()
		{
			SaveDataLocation locationOnDisk = YSaveManager.Instance.GetLocationOnDisk(this.m_SelectedEntrySettings);
			if (locationOnDisk != null)
			{
				string startInfo = "/select,\"" + locationOnDisk.SavePath + "\"";
				Process process = new Process();
				process.StartInfo = new ProcessStartInfo("explorer.exe", startInfo);
				process.Start();
			}
		}

		public void OnInputFieldEditStop(InputField input)
		{
			YGUIPanelButton.IgnoreCancelKey = true;
			// Invoke looks the method up by its name string, so that string must match
			// ResetIngoreCancelKeyFlag exactly. The flag is cleared 0.1 s later.
			base.Invoke("ResetIngoreCancelKeyFlag", 0.1f);
		}

		private void ResetIngoreCancelKeyFlag()
		{
			YGUIPanelButton.IgnoreCancelKey = false;
		}

		public void OnCancel()
		{
			this.ForgetSelectedEntries();
			this.OnDefaultCancel();
		}

		/// <summary>
		/// Clears YlandToModify before opening the creation panel, unlike OnSelEntryModify, which
		/// sets it to the selected save.
		/// </summary>
		public void OnCreateNew()
		{
			this.ForgetSelectedEntries();
			this.m_SceneManager.YlandToModify = null;
			PanelManager.ShowPanel(this.m_SceneManager.m_PanelYlandCreation);
		}

		public void OnFilterTextChange()
		{
			// The filter text is forced to upper case. ApplyFilterToYlandList compares it with the
			// upper-cased names, so the filter ignores case.
			this.m_FilterStr = this.m_FilterInputField.text.ToUpper();
			this.m_FilterInputField.text = this.m_FilterStr;
			this.PopulateYlandList();
		}

		/// <summary>
		/// Rebuilds the list only when the current source type is Internet.
		/// </summary>
		private void MultiplayerLauncher_OnSessionListUpdated(IEnumerable<SessionInfo> obj)
		{
			if (this.m_CurrGameSourceType == EGameSourceType.Internet)
			{
				this.PopulateYlandList();
			}
		}

		public void OnGameSourceSelLocal()
		{
			this.SetGameSourceType(EGameSourceType.Local);
		}

		public void OnGameSourceSelInet()
		{
			this.SetGameSourceType(EGameSourceType.Internet);
		}

		public void OnGameSourceSelFriends()
		{
			this.SetGameSourceType(EGameSourceType.Friends);
		}

		protected void ForgetSelectedEntries()
		{
		}

		private void RefreshSourceButtonsVisual()
		{
		}

		public override void RefreshPanel()
		{
			this.PopulateYlandList();
		}

		/// <summary>
		/// A selected scenario gets the scenario headline; otherwise the game headline is used. The
		/// message is the entry's text, a blank line, then the localized headline. Confirming
		/// deletes the entry and cancelling does nothing.
		/// </summary>
		private void OnDeleteClicked()
		{
			string headlineStrId = (this.m_SelectedScenario != null) ? "gui.generalConfirmPanel.deleteSelectedScenario" : "gui.generalConfirmPanel.deleteSelectedGame";
			CGUIYlandSelectionItem selectedItem = this.m_SelectedEntryGO.GetComponent<CGUIYlandSelectionItem>();
			this.m_SceneManager.EnableGenConfirmPanel(true, selectedItem.m_ItemText.text + "\n\n" + LanguageManager.Instance.GetTextValue(headlineStrId, false), delegate
			{
				this.OnSelEntryDelete();
			}, delegate
			{
			});
		}

		/// <summary>
		/// With 4 entries, -2 becomes 0 and 7 becomes 3.
		/// </summary>
		private int ClampIdx(int idx)
		{
			return Mathf.Clamp(idx, 0, this.m_ListEntries.Count - 1);
		}

		/// <summary>
		/// Returns -1 when the selection GameObject is not in the entry list.
		/// </summary>
		private int GetCurrEntryIdx()
		{
			for (int i = 0; i < this.m_ListEntries.Count; i++)
			{
				if (this.m_ListEntries[i] == this.m_SelectedEntryGO)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the name of the entry after the selected one. With 3 entries and index 1
		/// selected it returns index 2's name; with index 2 selected the loop ends before reaching
		/// it and the result is empty.
		/// </summary>
		private string GetFollowingEntryName()
		{
			if (this.m_ListEntries.Count <= 1)
			{
				return string.Empty;
			}
			for (int i = 0; i < this.m_ListEntries.Count - 1; i++)
			{
				if (this.m_ListEntries[i] == this.m_SelectedEntryGO && i++ < this.m_ListEntries.Count)
				{
					return this.m_ListEntries[i].GetComponent<CGUIYlandSelectionItem>().m_Settings.mName;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Puts favorites first and keeps the input order within both groups. [A*, B, C*] becomes
		/// [A, C, B].
		/// </summary>
		public List<YlandSettings> RearangeYlandList(List<YlandSettings> list)
		{
			List<YlandSettings> favorites = new List<YlandSettings>();
			List<YlandSettings> others = new List<YlandSettings>();
			foreach (YlandSettings current in list)
			{
				if (current.mIsFavorite)
				{
					favorites.Add(current);
				}
				else
				{
					others.Add(current);
				}
			}
			return favorites.Concat(others).ToList<YlandSettings>();
		}

		/// <summary>
		/// Filters, sorts newest first, then takes the favorites out. Example: 8 saves, 2 of them
		/// favorites, give 2 favorites, 5 recents from the other 6, and 1 in rest, sorted by name.
		/// </summary>
		protected void SeparateYlandList(List<YlandSettings> allList, out List<YlandSettings> favoritesList, out List<YlandSettings> recentsList, out List<YlandSettings> restList)
		{
			favoritesList = new List<YlandSettings>();
			recentsList = new List<YlandSettings>();
			restList = new List<YlandSettings>();
			List<YlandSettings> filteredList = this.ApplyFilterToYlandList(allList);
			List<YlandSettings> sortedList = this.SortYlandListByTime(filteredList);
			favoritesList = this.GetFavorites(ref sortedList, true);
			// This runs after favourites have been removed from sortedList, so recents are the five
			// newest non-favourite saves. Rest gets everything after them.
			recentsList = this.GetRecents(ref sortedList, 5, true);
			restList = this.SortYlandListAlph(sortedList);
		}

		/// <summary>
		/// With an empty filter, the input list instance itself is returned, not a copy.
		/// </summary>
		protected List<YlandSettings> ApplyFilterToYlandList(List<YlandSettings> allList)
		{
			if (!string.IsNullOrEmpty(this.m_FilterStr))
			{
				List<YlandSettings> filteredList = new List<YlandSettings>();
				foreach (YlandSettings current in allList)
				{
					if (current.mName.ToUpper().Contains(this.m_FilterStr))
					{
						filteredList.Add(current);
					}
				}
				return filteredList;
			}
			return allList;
		}

		/// <summary>
		/// Entries go into a dictionary, so two entries that are equal keys make Add throw. The
		/// order is by modification ticks, newest first, and ties follow the dictionary's
		/// enumeration order.
		/// </summary>
		private List<YlandSettings> SortYlandListByTime(List<YlandSettings> filteredList)
		{
			Dictionary<YlandSettings, long> dictionary = new Dictionary<YlandSettings, long>();
			List<YlandSettings> sortedList = new List<YlandSettings>();
			foreach (YlandSettings current in filteredList)
			{
				dictionary.Add(current, current.mModifiedDateTime.Ticks);
			}
			using (IEnumerator<KeyValuePair<YlandSettings, long>> enumerator = (
				from key in dictionary
				orderby key.Value descending
				select key).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<YlandSettings, long> entry = enumerator.Current;
					sortedList.Add(entry.Key);
				}
			}
			return sortedList;
		}

		/// <summary>
		/// Mutates the caller's list. Removal runs backward so removing one item does not shift the
		/// indices still to be checked. The favorites keep their newest-first order.
		/// </summary>
		private List<YlandSettings> GetFavorites(ref List<YlandSettings> list, bool remove = true)
		{
			List<YlandSettings> favorites = new List<YlandSettings>();
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].mIsFavorite)
				{
					favorites.Add(list[i]);
				}
			}
			if (remove)
			{
				for (int i = list.Count - 1; i >= 0; i--)
				{
					if (list[i].mIsFavorite)
					{
						list.RemoveAt(i);
					}
				}
			}
			return favorites;
		}

		/// <summary>
		/// Takes up to count leading items. With count 5 and 3 items, it returns all 3 and empties
		/// the list.
		/// </summary>
		private List<YlandSettings> GetRecents(ref List<YlandSettings> list, int count, bool remove = true)
		{
			List<YlandSettings> recents = new List<YlandSettings>();
			for (int i = 0; i < count; i++)
			{
				if (i >= list.Count)
				{
					break;
				}
				recents.Add(list[i]);
			}
			if (remove)
			{
				for (int i = recents.Count - 1; i >= 0; i--)
				{
					// The removed items are the first recents.Count elements of list, so removing
					// indices Count-1 down to 0 deletes exactly those leading items. Example: with
					// 3 taken, indices 2, 1 and 0 are removed.
					list.RemoveAt(i);
				}
			}
			return recents;
		}

		/// <summary>
		/// Orders by name with the default string comparer. As in the time sort, entries that are
		/// equal keys make Add throw.
		/// </summary>
		private List<YlandSettings> SortYlandListAlph(List<YlandSettings> list)
		{
			Dictionary<YlandSettings, string> dictionary = new Dictionary<YlandSettings, string>();
			List<YlandSettings> sortedList = new List<YlandSettings>();
			foreach (YlandSettings current in list)
			{
				dictionary.Add(current, current.mName);
			}
			using (IEnumerator<KeyValuePair<YlandSettings, string>> enumerator = (
				from key in dictionary
				orderby key.Value
				select key).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<YlandSettings, string> entry = enumerator.Current;
					sortedList.Add(entry.Key);
				}
			}
			return sortedList;
		}
	}
}
