/*
 * Shows one row in a file-selection list, either a ylands save or a scenario, recolors its button
 * to mark selection, and tells the owning panel when the row is picked. Awake caches the button
 * colors and must run before an Init overload, because _Init applies them through Unhighlight. A
 * click highlights the row and starts a 0.3-second wait. A second click before the wait ends
 * cancels it and takes the double-click path instead of the single-click one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ylands.persistence;
namespace ylands.gui {
	public class YGUIEditorSelectFileEntry : MonoBehaviour {

		/// <summary>
		/// Non-null only while a first click waits out its window; a click that finds it set counts
		/// as a double click.
		/// </summary>
		Coroutine m_ClickEvalCoro = null;

		private ColorBlock m_DefaltColor;
		private ColorBlock m_SelectedColor;
		private ColorBlock m_DisabledColor;
		private YGUIPanelSelectFile m_ParentPanel;
		private Text m_Text;
		private Button m_Button;
		public int EntryHitIndex { get; private set; }
		public ScenarioSettings ScsEntry { get; private set; }
		public YlandSettings YsEntry { get; private set; }

		void Awake() {

			m_Button = GetComponent<Button>();
			m_DefaltColor = m_Button.colors;
			
			// Only the normal state gets a fixed gray; the other states keep the button's own
			// colors.
			m_DefaltColor.normalColor = new Color32(197,201,204,255);
			m_SelectedColor = m_DefaltColor;
			// The selected look uses the highlighted color as the resting color, so a selected row
			// looks hovered even without the pointer.
			m_SelectedColor.normalColor = m_SelectedColor.highlightedColor;
		}

		public void Init(int entryIndex, YlandSettings ys, YGUIPanelSelectFile parentPanel) {
			YsEntry = ys;
			ScsEntry = null;
			// When no scenario matches the save's guid, the label ends in "(???)" in place of the
			// scenario name.
			var scsHit = YSaveManager.Instance.AllScenarioSettings.Find(x => x.Guid == ys.mScenarioGuid);
			var scsName = scsHit == null ? "???" : scsHit.Name;
			EntryText.text = String.Format("{0} ({1})", ys.mName, scsName);

			_Init(entryIndex, parentPanel);
		}
		public void Init(int entryIndex, ScenarioSettings scs, YGUIPanelSelectFile parentPanel) {
			ScsEntry = scs;
			YsEntry = null;
			EntryText.text = scs.Name;
			_Init(entryIndex, parentPanel);
		}

		private void _Init(int entryIndex, YGUIPanelSelectFile parentPanel) {

			m_ParentPanel = parentPanel;

			Unhighlight();

			EntryHitIndex = entryIndex;
		}

		public void OnEntryClicked() {

			Highlight();

			// Check if we manage to evaluate the second click in time, as we're using both a single and a doulbe click in the same handler.
			// Kinda dirty, but does the trick.
			if (m_ClickEvalCoro != null) {
				StopCoroutine(m_ClickEvalCoro);
				m_ClickEvalCoro = null;
				OnEntryDblClicked();
			}
			else {
				m_ClickEvalCoro = StartCoroutine(ClickEval());
				// The panel hears only about the first click; a second click within the window
				// does not report the row again.
				m_ParentPanel.EntrySelected(this);
			}
		}

		IEnumerator ClickEval() {
			// If no second click stops this coroutine in time, the click counts as a single click.
			yield return new WaitForSeconds(0.3f);
			OnEntrySimpleClicked();
			m_ClickEvalCoro = null;
		}

		void OnEntryDblClicked() {
		}

		void OnEntrySimpleClicked() {
		}

		public void OnPointerEntered() {
		}

		public void OnPointerLeft() {
		}
			
		public Text EntryText {
			get {
				if (m_Text == null) {
					// Looked up lazily, so Init can set the label on its first call without an
					// earlier setup step.
					m_Text = transform.FindChild("Text").GetComponent<Text>();
				}
				return m_Text;
			}
		}

		public void Deselect() {
			Unhighlight();
		}

		public void Highlight() {
			m_Button.colors = m_SelectedColor;
		}

		public void Unhighlight() {
			m_Button.colors = m_DefaltColor;
		}
	}
}
