/*
 * Shows a scrollable file list in one of two modes, scenarios or save games, and lets the user
 * open one entry in edit mode. Opening the panel or switching modes rebuilds the list: old entries
 * are destroyed, saves are reloaded, and new entries are cloned from a template. Entries report
 * clicks back through EntrySelected, which keeps a single selection and enables Open; closing the
 * panel clears it.
 */
namespace ylands.gui {

	using System;
	using System.Collections.Generic;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;
	using ylands.persistence;

	/// <summary>
	/// Show file selection screen with a scrollable list of files
	/// </summary>
	public class YGUIPanelSelectFile : CGUIPanel {

		public Text m_Text;
		public YGUIEditorSelectFileEntry m_EntryPrefab;
		public Transform m_ListContentTr;

		public Button m_ShowScenarioButton;
		public Button m_ShowGameButton;
		public Button m_OpenButton;

		public Text m_HeaderText;

		public Scrollbar m_Scrollbar;

		protected override void OnOpenOrClose(bool open) {

			base.OnOpenOrClose (open);

			if(open) {
				RefreshList ();
			} else {
				
				// Closing deselects the highlighted entry, so a reopened panel starts with none.
				if(m_SelectedEntry != null) {
					m_SelectedEntry.Deselect();
				}

				m_SelectedEntry = null;
			}

		}

		private YGUIEditorSelectFileEntry m_SelectedEntry;

		/// <summary>
		/// Kept across closing, so reopening shows the last chosen list.
		/// </summary>
		private bool m_ShowingScenarios = true;
		private List<YGUIEditorSelectFileEntry> m_EntriesList = new List<YGUIEditorSelectFileEntry>();
		private void RefreshList() {

			ClearEntries ();

			if (m_ShowingScenarios) {
				RefreshScenarioList ();
			} else {
				RefreshGamesList ();
			}

			// Set after the rebuild, so it applies to the new content.
			m_Scrollbar.value = 1f;

			RefreshButtons ();
		}

		private IEnumerator ScrollBarSetDelayed() {
			yield return null;
			m_Scrollbar.value = 1f;
		}


		private YGUIEditorSelectFileEntry CreateEntry() {

			GameObject entryGao = GameObject.Instantiate (m_EntryPrefab.gameObject);
			// The clone is forced active, so the template object itself can stay inactive.
			entryGao.SetActive (true);
			entryGao.transform.SetParent (m_ListContentTr);
			entryGao.transform.localPosition = Vector3.zero;
			entryGao.transform.localScale = Vector3.one;
			YGUIEditorSelectFileEntry entry = entryGao.GetComponent<YGUIEditorSelectFileEntry> ();

			m_EntriesList.Add(entry);

			return entry;
		}

		private void RefreshButtons() {
			// Only the button for the other mode is visible, and Open is interactable only with a
			// selection.
			m_ShowScenarioButton.gameObject.SetActive (!m_ShowingScenarios);
			m_ShowGameButton.gameObject.SetActive (m_ShowingScenarios);

			m_OpenButton.interactable = (m_SelectedEntry != null);
		}

		private void RefreshScenarioList() {

			m_HeaderText.text = g.LangManager.GetTextValue("editor.fileSelectPanel.headerScenarios");

			m_SelectedEntry = null;

			YSaveManager ysm = YSaveManager.Instance;
			ysm.InitSaves();

			foreach(ScenarioSettings scs in ysm.AllScenarioSettings) {
				ScenarioWorld scw = ysm.GetScenarioSaveData(scs).LoadScenarioWorld();

				// Each scenario world is loaded to read its data type; only EXACT_YLAND scenarios
				// are listed.
				if(scw.YlandDataType == ScenarioWorld.DataType.EXACT_YLAND) {
					AddEntry(scs);
				}
			}
		}

		private void RefreshGamesList() {

			m_HeaderText.text = g.LangManager.GetTextValue("editor.fileSelectPanel.headerGames");
			m_SelectedEntry = null;
			YSaveManager ysm = YSaveManager.Instance;

			ysm.InitSaves();

			foreach(YlandSettings ys in ysm.AllSaveGames) {
				AddEntry(ys);
			}
		}

		public void EntrySelected(YGUIEditorSelectFileEntry entry) {
			
			// Reselecting the current entry does nothing; otherwise the previous entry is told to
			// deselect.
			if(m_SelectedEntry == entry) {
				return;
			}

			if(m_SelectedEntry != null) {
				m_SelectedEntry.Deselect();
			}

			m_SelectedEntry = entry;

			RefreshButtons ();

		}

		private void AddEntry(ScenarioSettings scs) {

			YGUIEditorSelectFileEntry entry = CreateEntry ();
			// The index is the list count after CreateEntry added the entry, so numbering starts
			// at 1 and the third entry gets 3.
			entry.Init (m_EntriesList.Count, scs, this);

		}

		private void AddEntry(YlandSettings ys) {

			YGUIEditorSelectFileEntry entry = CreateEntry ();
			entry.Init (m_EntriesList.Count, ys, this);

		}

		private void ClearEntries() {
			for(int i=0; i<m_EntriesList.Count; i++) {
				// Destroy removes the objects at the end of the frame, while the list is emptied
				// at once.
				Destroy(m_EntriesList[i].gameObject);
			}
			m_EntriesList.Clear ();
		}

		public void OnClickedOpen() {

			if(m_SelectedEntry != null) {

				// Both values are read before going back in the panel succession; a non-null
				// save-game entry wins over the scenario entry.
				YlandSettings ys = m_SelectedEntry.YsEntry;
				ScenarioSettings scs = m_SelectedEntry.ScsEntry;

				g.PanelManager.GoBackInPanelSuccession();
				
				if(ys != null) {
					CGameModeManager.Instance.EditMode.Edit(ys);
				} else {
					CGameModeManager.Instance.EditMode.Edit(scs);
				}
			}

		}

		public void OnClickedShowScenarios() {

			m_ShowingScenarios = true;
			RefreshList ();
		}

		public void OnClickedShowGames() {

			m_ShowingScenarios = false;
			RefreshList ();
		}

		public void OnClickedCancel() {
			g.PanelManager.GoBackInPanelSuccession();
		}
	}
}
