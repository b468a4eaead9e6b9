/*
 * Browses LAN and internet multiplayer sessions and lists the ones matching the typed passphrase.
 * Opening the panel starts the session browser with callbacks that cache each new session list and
 * rebuild buttons, and update the status line; closing stops browsing. A coroutine refreshes
 * button states every frame while it runs. A rebuild shows LAN sessions first, then a divider and
 * internet sessions, pads to 12 slots with placeholders, and links gamepad navigation between
 * buttons. Rebuilds are skipped while a session button is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static ylands.gui.g;
using ylands.mp;

namespace ylands.gui
{
	public class CGUIPanelLifeModeYlandListOnline : CGUIPanelGeneralYlandList
	{
		/// <summary>
		/// Minimum slot count; placeholders pad up to it, but more real buttons than this are still
		/// all created.
		/// </summary>
		private const int MAX_BUTTONS_PER_PAGE = 12;

		/// <summary>
		/// Static flag set when the player chooses to host, and reset each time this panel opens.
		/// </summary>
		public static bool HostingSelected = false;
		
		public UnityEngine.UI.InputField m_PassphraseText;
		public UnityEngine.UI.Text _statusText;
		public UnityEngine.Transform m_GamesListParentTr;
		public UnityEngine.GameObject m_GameButtonPrefab;
		public UnityEngine.GameObject m_GameButtonEmptyPrefab;
		public UnityEngine.UI.Button m_PassButton;
		public UnityEngine.UI.Button m_SearchButton;
		private List<YGUIOnlineGameButton> m_GameButtons = new List<YGUIOnlineGameButton>();
		private List<UnityEngine.GameObject> m_EmptyGameButtons = new List<UnityEngine.GameObject>();
		/// <summary>
		/// Latest session list from the browser, kept so PopulateYlandList can rebuild without
		/// waiting for new results.
		/// </summary>
		private List<SessionInfo> _lastSessionList = new List<SessionInfo>();
		private YGUIOnlineGameButton m_SelectedButton;

		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);

			// Buttons are cleared on both open and close, so a reopened panel never shows stale
			// sessions.
			ClearGameButtons();

			if (open)
			{
				HostingSelected = false;
				RefreshStatusText(SessionBrowserStates.SearchingLan);
				SessionBrowser.StartBrowsing(
					x =>
					{
						// Unity's bool check on the component is false after it is destroyed, so
						// late browser callbacks are dropped instead of touching a dead panel.
						if (this)
							OnSessionListUpdated(x);
					},
					x =>
					{
						if (this)
							RefreshStatusText(x);
					},
					NetworkGameVisibility.LAN_AND_INTERNET);
				
				StartCoroutine(RefreshCor());
			}
			else
			{
				SessionBrowser.StopBrowsing();
			}
		}

		public void Init()
		{
		}


		private void OnDestroy()
		{
		}


		protected override void PopulateYlandList()
		{
			// While a button is selected the list is not rebuilt, so incoming session updates do
			// not destroy the selected button.
			if (SelectedButton != null)
			{
				return;
			}

			base.PopulateYlandList();
			
			if (_lastSessionList != null)
				_PopulateYlandList(_lastSessionList);
		}

		public override void SetSelectedEntry(YlandSettings entry, SessionInfo session, UnityEngine.GameObject entryGO, ScenarioSettings scs = null)
		{
			// Online entries never carry a scenario; any passed scenario is replaced with null.
			base.SetSelectedEntry(entry, session, entryGO, null);
		}

		private void _PopulateYlandList(List<SessionInfo> allYlands)
		{
			List<SessionInfo> lans = new List<SessionInfo>();
			List<SessionInfo> internet = new List<SessionInfo>();

			// Existing buttons are removed first because every rebuild recreates the whole list.
			ClearGameButtons();
			SeparateYlandSessionList(allYlands, lans, internet);

			if(lans.Count > 0)
			{
				for (int i = 0; i < lans.Count; i++)
				{
					CreateGameButton(lans[i], true);
				}
			}

			if(internet.Count > 0)
			{
				// The divider is only added when at least one internet session passed the filter.
				string divString = LocalizeExt.LocalizeBase("sessionBrowser.sessionType.global", false);
				CreateDivider(divString, this.m_ListContent);

				for (int i = 0; i < internet.Count; i ++)
				{
					CreateGameButton(internet[i], false);
				}
			}
			

			// Navigation is linked before placeholders exist, so only real session buttons take
			// part.
			RefreshNavigation();

			// Pads up to 12 slots; with 12 or more sessions no placeholders are made.
			for (int i = m_GameButtons.Count; i < MAX_BUTTONS_PER_PAGE; i++)
			{
				CreateEmptyGameButton();
			}
		}

		/// <summary>
		/// Chains each session button up and down to its neighbours; the last button goes down to
		/// the search button, and both the search and passphrase buttons go up to it. Navigation is
		/// a struct, so each one is copied, edited and assigned back.
		/// </summary>
		private void RefreshNavigation()
		{
			if (m_GameButtons.Count > 0)
			{
				for (int i = 0; i < m_GameButtons.Count; i++)
				{
					if (i > 0)
					{
						UnityEngine.UI.Navigation currentNavUp = m_GameButtons[i].GetComponent<UnityEngine.UI.Button>().navigation;
						currentNavUp.selectOnUp = m_GameButtons[i - 1].GetComponent<UnityEngine.UI.Button>();
						m_GameButtons[i].GetComponent<UnityEngine.UI.Button>().navigation = currentNavUp;

						UnityEngine.UI.Navigation prevNavDown = m_GameButtons[i - 1].GetComponent<UnityEngine.UI.Button>().navigation;
						prevNavDown.selectOnDown = m_GameButtons[i].GetComponent<UnityEngine.UI.Button>();
						m_GameButtons[i - 1].GetComponent<UnityEngine.UI.Button>().navigation = prevNavDown;
					}
				}

				UnityEngine.UI.Button firstPresetButton = m_GameButtons[m_GameButtons.Count - 1].GetComponent<UnityEngine.UI.Button>();
				UnityEngine.UI.Navigation nav = firstPresetButton.navigation;
				// A single button has nothing above it.
				if (m_GameButtons.Count > 1)
				{
					nav.selectOnUp = m_GameButtons[m_GameButtons.Count - 2].GetComponent<UnityEngine.UI.Button>();
				}
				else
				{
					nav.selectOnUp = null;
				}
				nav.selectOnDown = m_SearchButton;
				firstPresetButton.navigation = nav;

				nav = m_SearchButton.navigation;
				nav.selectOnUp = firstPresetButton;
				m_SearchButton.navigation = nav;

				nav = m_PassButton.navigation;
				nav.selectOnUp = firstPresetButton;
				m_PassButton.navigation = nav;
			}
		}

		private IEnumerator RefreshCor()
		{
			while (true)
			{
				// Yielding null resumes the loop once per frame, so button states follow selection
				// changes continuously.
				yield return null;
				
				RefreshButtonsStates();
			}
		}

		private void SeparateYlandSessionList(List<SessionInfo> sessions, List<SessionInfo> outLans, List<SessionInfo> outInternet)
		{
			for (int i = 0; i < sessions.Count; i++)
			{
				if (IsSessionValidAndMatchesPassword(sessions[i]))
				{
					// Sessions from a local UdpKit source count as LAN; any other source goes to
					// the internet group.
					if (sessions[i].Session.Source == UdpKit.UdpSessionSource.Local)
						outLans.Add(sessions[i]);
					else
						outInternet.Add(sessions[i]);
				}
			}
			
			// Both groups are sorted by yland name and host username.
			outLans.SortBy(x => x.Descriptor.YlandName, x => x.Descriptor.HostUsername);
			outInternet.SortBy(x => x.Descriptor.YlandName, x => x.Descriptor.HostUsername);
		}

		/// <summary>
		/// Password protection must match whether a passphrase is typed: empty text shows only
		/// unprotected sessions, and text such as "abc" shows only protected sessions whose
		/// descriptor accepts it.
		/// </summary>
		private bool IsSessionValidAndMatchesPassword(SessionInfo session)
		{
			string passphrase = m_PassphraseText.text;
			bool hasPass = !string.IsNullOrEmpty(passphrase);
			
			SessionDescriptorToken descriptor = session.Descriptor;

			if (descriptor.IsPasswordProtected != hasPass)
			{
				return false;
			}
			
			if (hasPass)
			{
				// check password value
				return session.Descriptor.IsPassword(passphrase);
			}
			
			return true;
		}


		/// <summary>
		/// Joins with whatever passphrase is currently typed.
		/// </summary>
		public void OnPlayClient(SessionInfo session)
		{
			ForgetSelectedEntries();
			string passphrase = m_PassphraseText.text;
			m_SceneManager.JoinOnlineSession(session, passphrase);
		}


		public void OnPassPhraseSubmit()
		{
			// Stored in the global slot before refreshing, then the session list is refreshed.
			GCurrentMpPasswordGuess_Hack.Value = m_PassphraseText.text;
			OnRefresh();
		}


		public void OnHostGamePressed()
		{
			HostingSelected = true; 
			PanelManager.ShowPanel(m_SceneManager.m_PanelScenarioList);
		}

		void OnSessionListUpdated(List<SessionInfo> sessions)
		{
			// Copied into the cache rather than keeping the caller's list object.
			_lastSessionList.Clear();
			_lastSessionList.AddRange(sessions);
			PopulateYlandList();
		}

		public void OnRefresh()
		{
			// Does nothing when no session browser instance exists; otherwise the list is cleared
			// until fresh results arrive through the update callback.
			if (SessionBrowser.Instance)
			{
				ClearYlandList();
				SessionBrowser.Instance.RefreshSessionList();
			}
		}
		
		
		private void CreateGameButton(SessionInfo info, bool isLan)
		{
			UnityEngine.GameObject newButton = UnityEngine.Object.Instantiate(this.m_GameButtonPrefab);
			YGUIOnlineGameButton button = newButton.GetComponent<YGUIOnlineGameButton>();
			this.m_GameButtons.Add(button);

			newButton.transform.SetParent(this.m_GamesListParentTr);
			newButton.SetActive(true);
			newButton.transform.localScale = UnityEngine.Vector3.one;
			newButton.transform.localPosition = UnityEngine.Vector3.zero;
			button.Init(info, this, isLan);
		}


		private void CreateEmptyGameButton()
		{
			UnityEngine.GameObject newButton = UnityEngine.Object.Instantiate(m_GameButtonEmptyPrefab);
			m_EmptyGameButtons.Add(newButton);

			newButton.transform.SetParent(m_GamesListParentTr);
			newButton.SetActive(true);
			newButton.transform.localScale = UnityEngine.Vector3.one;
			newButton.transform.localPosition = UnityEngine.Vector3.zero;
		}


		private void ClearGameButtons()
		{
			foreach (YGUIOnlineGameButton button in m_GameButtons)
			{
				UnityEngine.Object.Destroy(button.gameObject);
			}
			m_GameButtons.Clear();

			foreach (UnityEngine.GameObject emptyButton in m_EmptyGameButtons)
			{
				UnityEngine.Object.Destroy(emptyButton);
			}
			m_EmptyGameButtons.Clear();
		}
		
		/// <summary>
		/// Builds the status from bit flags: a LAN part, then a master-server part that reads
		/// connecting unless the connected flag is set. The refreshing flag replaces the whole
		/// text. Example: SearchingLan plus ConnectedToMaster gives the LAN-searching text, a
		/// comma, and the connected text.
		/// </summary>
		void RefreshStatusText(SessionBrowserStates states)
		{
			string statusText = string.Empty;
			
			if ((states & SessionBrowserStates.SearchingLan) != 0)
			{
				statusText = LocalizeExt.LocalizeBase("sessionBrowser.searchLan", false);
			}
			else
			{
				statusText = LocalizeExt.LocalizeBase("sessionBrowser.searchLanUnavailable", false);
			}
			
			string tempStatusText = statusText + ", " + LocalizeExt.LocalizeBase("sessionBrowser.connectingToMasterServer", false);
			if ((states & SessionBrowserStates.ConnectedToMaster) != 0)
			{
				tempStatusText = statusText + ", " + LocalizeExt.LocalizeBase("sessionBrowser.masterServerConnected", false);
			}

			if ((states & SessionBrowserStates.RefreshingSessionList) != 0)
			{
				tempStatusText = LocalizeExt.LocalizeBase("sessionBrowser.refreshingSessionList", false);
			}
			_statusText.text = tempStatusText;
		}

		/// <summary>
		/// Setting the same button again changes nothing; any non-null value blocks list rebuilds
		/// in PopulateYlandList.
		/// </summary>
		public YGUIOnlineGameButton SelectedButton
		{
			get
			{
				return m_SelectedButton;
			}
			set
			{
				if (this.m_SelectedButton == value)
				{
					return;
				}

				this.m_SelectedButton = value;
			}
		}
		
		public void OnBack()
		{
			PanelManager.GoBackInPanelSuccession();
		}
	}
}
