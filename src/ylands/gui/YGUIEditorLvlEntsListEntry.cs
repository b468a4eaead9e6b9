/*
 * Backs one row of the scene's game-logic object list. Init binds an object and shows its name,
 * and every click selects it through YGUIEditorSceneEntsPanel. A second click within 0.3 s cancels
 * the pending single-click step and opens the object's panel, so two quick clicks select twice and
 * then open it.
 */
using System.Collections;
using ylands.scripts;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui {
    public class YGUIEditorLvlEntsListEntry : MonoBehaviour {
        private EditGameLogicObject m_Entry;
        private Coroutine m_ClickEvalCoro;
        /// <summary>
        /// Both colour blocks are built in Awake, so Awake must run before Init, Highlight or
        /// Unhighlight.
        /// </summary>
        private ColorBlock m_DefaltColor;
        private ColorBlock m_SelectedColor;
        private Button m_Button;

        public EditGameLogicObject Entry {
            get {
                return m_Entry;
            }
        }

        private void Awake() {
            m_Button = GetComponent<Button>();
            m_DefaltColor = m_Button.colors;
            // These components are scaled from 0-255 into Unity's 0 to 1 color range.
            m_DefaltColor.normalColor = new Color(197f / 255f, 201f / 255f, 204f / 255f);
            m_SelectedColor = m_DefaltColor;
            // The selected look shows the button's highlighted colour even when the pointer is not
            // over it.
            m_SelectedColor.normalColor = m_SelectedColor.highlightedColor;
        }

        public void Init(EditGameLogicObject entry) {
            m_Entry = entry;

            Unhighlight();

            GetComponent<Text>().text = entry.name;
        }

        public void OnEntryClicked() {
            YGUIEditorSceneEntsPanel.Instance.OnEntrySelected(m_Entry, this);
            if (m_ClickEvalCoro != null) {
                StopCoroutine(m_ClickEvalCoro);
                m_ClickEvalCoro = null;
                OnEntryDblClicked();
            }
            else {
                m_ClickEvalCoro = StartCoroutine(ClickEval());
            }
        }

        /// <summary>
        /// Clearing m_ClickEvalCoro after the wait closes the double-click window.
        /// </summary>
        private IEnumerator ClickEval() {
            yield return new WaitForSeconds(0.3f);
            OnEntrySimpleClicked();
            m_ClickEvalCoro = null;
        }

        public void SimulateClick() {
            OnEntryClicked();
        }

        private void OnEntryDblClicked() {
            YGUIGameLogicObjPanelsManager.ShowPanel(m_Entry, false);
        }

        private void OnEntrySimpleClicked() {
        }

        public void OnPointerEntered() {
        }

        public void OnPointerLeft() {
        }

        public void Highlight() {
            m_Button.colors = m_SelectedColor;
        }

        public void Unhighlight() {
            m_Button.colors = m_DefaltColor;
        }
    }
}
