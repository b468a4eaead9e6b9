/*
 * Shows a codex panel with one topic button per text overlay object and displays the chosen
 * topic's background and text. On open it rebuilds the buttons, links them with explicit up and
 * down navigation that ends at the Done button, refreshes the page and hides the indicator
 * instantly; on close it destroys the buttons. Each topic is identified by the lower-cased name of
 * its overlay, which also forms its background resource path and its title key. SetActiveTopic
 * records an index that the next PopulateTopicList selects, and it activates the indicator with
 * that topic's title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui {
    public class YGUIPanelCodex : CGUIPanel {
        public GameObject m_TopicButtonTemplate;
        public GameObject m_ButtonDone;
        public RawImage m_PageImage;
        public YGUICodexIndicator m_Indicator;
        public GameObject[] m_TextOverlays;
        public VerticalLayoutGroup m_VertLayerGroup;

        private YGUIPanelCodexTopicButton m_ActiveButton;
        public Texture2D m_CodexFrontPageImage = null;
        public GameObject m_FrontPageObjects = null;
        public GameObject m_NoGamepadSupportWarning = null;
        /// <summary>
        /// For example, an overlay named "Topic1" loads the resource "GUI/Codex/Codex_bcg_topic1".
        /// </summary>
        private string m_ImagesPath = "GUI/Codex/Codex_bcg_";
        private Texture2D m_ImageTexture = null;
        /// <summary>
        /// -1 means no topic was requested; SetActiveTopic sets this value and PopulateTopicList
        /// reads it.
        /// </summary>
        private int m_ActiveTopicIdx = -1;
        private List<YGUIPanelCodexTopicButton> m_TopicButtons = new List<YGUIPanelCodexTopicButton>();

        protected override void OnOpenOrClose(bool open) {
            base.OnOpenOrClose(open);
            if( open ) {
                PopulateTopicList();
                Refresh();

                // HACK: Codex has custom image bcgs which don't scale well with height larger than base 1080p.
                // Here we post-process the camera transform and scale the panel + backgrounds
                YGuiUtility.UpscaleGUIForLargerResolutions(transform, 1.5f);

                // The indicator is hidden instantly while the codex itself is open.
                m_Indicator.HideInst();
            } else {
                ClearTopicButtons();
            }
        }

        private void RefreshImageBcgAndText() {
            Texture2D loadedTexture = null;
            HideAllTextOverlays();
            // With no selected button, the front page image and objects are shown instead of a
            // topic.
            if( m_ActiveButton != null ) {
                m_FrontPageObjects.SetActive(false);
                // A button's Idx is the overlay index it was created from, so it selects both the
                // overlay and the background.
                string txtIdx = m_TextOverlays[m_ActiveButton.Idx].name.ToLower();
                loadedTexture = g.LoadResource<Texture2D>(m_ImagesPath + txtIdx);
                m_TextOverlays[m_ActiveButton.Idx].SetActive(true);
            } else {
                loadedTexture = m_CodexFrontPageImage;
                m_FrontPageObjects.SetActive(true);
            }
            // The gamepad warning follows the current input device on every refresh.
            m_NoGamepadSupportWarning.SetActive(g.GamepadActive);
            m_PageImage.texture = loadedTexture;
        }

        private void HideAllTextOverlays() {
            foreach( GameObject go in m_TextOverlays ) {
                go.SetActive(false);
            }
        }

        private int GetCodexTopicIdxForId(string codexTopicId) {
            // Both sides are lower-cased, so matching ignores case; the first matching overlay
            // wins, and no match gives -1.
            string topicId = codexTopicId.ToLower();
            for (int i = 0; i < m_TextOverlays.Length; i++) {
                if (m_TextOverlays[i].name.ToLower().Equals(topicId)) {
                    return i;
                }
            }
            return -1;
        }

        public void SetActiveTopic(string codexTopicId) {
            m_ActiveTopicIdx = GetCodexTopicIdxForId(codexTopicId);
            m_FrontPageObjects.SetActive(m_ActiveTopicIdx == -1);
            m_NoGamepadSupportWarning.SetActive(g.GamepadActive);
            if( m_ActiveTopicIdx < 0 ) {
                return;
            }
            // Show indicator
            string txtIdx = m_TextOverlays[m_ActiveTopicIdx].name.ToLower();
            // For an overlay named "Topic1" the key is "codex.topic.topic1.1", the same key used
            // for that topic's button title.
            m_Indicator.Activate("codex.topic." + txtIdx + ".1");
        }

        public void Refresh() {
             RefreshImageBcgAndText();
         }

        private void ClearTopicButtons() {
            for( int i = 0; i < m_TopicButtons.Count; i++ ) {
                if( m_TopicButtons[i] != null ) {
                    // Entries that compare equal to null are skipped before destroying.
                    Destroy(m_TopicButtons[i].gameObject);
                }
            }
            m_TopicButtons.Clear();
        }

         private void PopulateTopicList() {
             ClearTopicButtons();
            for( int i = 0; i < m_TextOverlays.Length; i++ ) {
                // Buttons are created in overlay order, so the list index, the button Idx and the
                // overlay index coincide, which the m_TopicButtons[m_ActiveTopicIdx] lookup below
                // relies on.
                m_TopicButtons.Add(CreateTopicButton(i));
            }
             RefreshNavigation();

            if( m_ActiveTopicIdx != -1 ) {
                // Selecting through the click handler also marks the requested topic as read.
                OnTopicButtonClicked(m_TopicButtons[m_ActiveTopicIdx].gameObject);
            }

            StartCoroutine(VertLayerGroupHack());
         }

        /// <summary>
        /// HACK: Something's broken with the layout group.
        /// If we disable and re-enable it, it makes transpiered
        /// buttons line up properly in the list.
        /// </summary>
        private IEnumerator VertLayerGroupHack() {
            // Waits one frame so the newly created buttons exist before the group is toggled.
            yield return null;
            m_VertLayerGroup.enabled = false;
            m_VertLayerGroup.enabled = true;
        }

          private void RefreshNavigation() {
            for( int i = 0; i < m_TopicButtons.Count; i++ ) {
                // Down from each button leads to the next one, and down from the last leads to
                // Done; from the second button on, up leads to the previous one.
                if( i < m_TopicButtons.Count-1 ) {
                    YGuiUtility.SetNavigation(m_TopicButtons[i].gameObject, m_TopicButtons[i+1].gameObject,
                                              new Vector2(0f, -1f), makeExplicit:true);
                } else {
                      YGuiUtility.SetNavigation(m_TopicButtons[i].gameObject, m_ButtonDone,
                                                new Vector2(0f, -1f), makeExplicit:true);
                }

                if( i > 0 ) {
                    YGuiUtility.SetNavigation(m_TopicButtons[i].gameObject, m_TopicButtons[i-1].gameObject,
                                              new Vector2(0f, 1f), makeExplicit:true);
                }
            }
            // Up from Done returns to the last topic button, so this step needs at least one topic
            // button.
            YGuiUtility.SetNavigation(m_ButtonDone, m_TopicButtons[m_TopicButtons.Count-1].gameObject,
                                      new Vector2(0f, 1f), makeExplicit:true);
        }

        private YGUIPanelCodexTopicButton CreateTopicButton(int topicIdx) {
            GameObject go = Instantiate(m_TopicButtonTemplate);
            // Clones go under the template's parent with unit scale and zero position, and each is
            // named by its 1-based index, so topic 0 is named "1".
            go.transform.SetParent(m_TopicButtonTemplate.transform.parent);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.name = (topicIdx + 1).ToString();
            go.SetActive(true);

            YGUIPanelCodexTopicButton codexTopicButton = go.GetComponent<YGUIPanelCodexTopicButton>();
            string txtIdx = m_TextOverlays[topicIdx].name.ToLower();
            codexTopicButton.ButtonText = g.LangManager.GetTextValue("codex.topic." + txtIdx + ".1", false);
            codexTopicButton.Idx = topicIdx;
            // Read tracking works through this hint entry; if it is null, MarkAsRead does nothing.
            codexTopicButton.HintEntry = TutorialHintEntryProcessor.GetHintEntryByTopicId(txtIdx);
            return codexTopicButton;
        }

        public void OnTopicButtonClicked( GameObject buttonGO )
        {
            // The previous button is deselected first, so only one button shows as selected.
            if( m_ActiveButton != null ) {
                m_ActiveButton.ToggleSelection(false);
            }
            m_ActiveButton = buttonGO.GetComponent<YGUIPanelCodexTopicButton>();
            m_ActiveButton.ToggleSelection(true);
            m_ActiveButton.MarkAsRead();
            Refresh();
        }

        public void OnCloseClicked()
        {
            g.PanelManager.GoBackInPanelSuccession();
        }
    }
}
