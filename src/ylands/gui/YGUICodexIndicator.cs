/*
 * Runs a notice that slides its RectTransform horizontally between three x positions. Activate
 * stores a localization key, builds the text and enters ALL_VISIBLE. From there, delayed
 * coroutines step the notice to ICON_VISIBLE after 5 seconds and to HIDDEN 10 seconds after that,
 * and MoveToXPos animates each step. Every state change goes through ToggleState, which stops any
 * pending coroutines first, so a newer state always replaces the old timeline. While shown, the
 * notice listens for language changes to rebuild its text, and it drops that listener and
 * deactivates itself at the end of a slide into HIDDEN.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui {
    public class YGUICodexIndicator : MonoBehaviour {
        public float m_XPosFullyVisible;
        public float m_XPosOffscreenPartially;
        public float m_XPosOffscreenTotally;
        public Text m_Text;
        public Text m_KeybindText;

        public enum EStates {
            NOT_DEF,
            HIDDEN,
            ICON_VISIBLE,
            ALL_VISIBLE
        }

        private RectTransform m_RT;
        /// <summary>
        /// NOT_DEF means no position has been applied yet; both Awake and the first ToggleState
        /// snap the notice to the fully offscreen x in that case.
        /// </summary>
        private EStates m_CurrentState = EStates.NOT_DEF;
        private string m_TopicTxtDb = string.Empty;

        private void Awake() {
            if( m_CurrentState == EStates.NOT_DEF ) {
                SetInitialPos();
            }
        }

        private void HandleLanguageChange() {
            RefreshText();
        }

        private void SetInitialPos() {
            RT.anchoredPosition = new Vector2(m_XPosOffscreenTotally, RT.anchoredPosition.y);
        }

        public void Activate(string topicTxtDb) {
            m_TopicTxtDb = topicTxtDb;
            // The keybind hint is hidden while a gamepad is active.
            m_KeybindText.enabled = !g.GamepadActive;
            RefreshText();
            ToggleState(EStates.ALL_VISIBLE);
        }

        private void RefreshText() {
            if (StringUtil.IsNullOrWhitespaces(m_TopicTxtDb)) {
                m_Text.text = string.Empty;
            } else {
                string txtTopic = g.LangManager.GetTextValue(m_TopicTxtDb, false);
                string txtCommon = g.LangManager.GetTextValue("gui.hint.codexNotice", false);
                // The common notice is a format string whose {0} receives the topic title wrapped
                // in a rich-text color tag.
                m_Text.text = string.Format(txtCommon, "<color=#FFC14D>" + txtTopic + "</color>");
            }
        }

        public void HideInst() => ToggleState(EStates.HIDDEN, instant:true);

        public void ToggleState(EStates state, bool instant=false) {
            // Requesting the state it is already in does nothing, so a second Activate while
            // ALL_VISIBLE updates the text but does not restart the 5-second timer.
            if( state == m_CurrentState ) {
                return;
            }
            if( m_CurrentState == EStates.NOT_DEF ) {
                SetInitialPos();
            }
            m_CurrentState = state;
            // This subscription runs on every state change while active, so any earlier
            // registration is removed first to keep the handler registered only once.
            if( gameObject.activeInHierarchy ) {
                LanguageManager.Instance.OnLanguageChanged -= HandleLanguageChange;
                LanguageManager.Instance.OnLanguageChanged += HandleLanguageChange;
            }
            gameObject.SetActive(true);
            // This cancels both a slide in progress and a pending delayed state change, so only
            // the newest state drives the notice.
            StopAllCoroutines();
            float desiredPos = 0f;
            float speed = 1f;
            switch( state ) {
                case EStates.ALL_VISIBLE:
                    desiredPos = m_XPosFullyVisible;
                    speed = 2f;
                    StartCoroutine(DelayedStateChange(EStates.ICON_VISIBLE, 5f));
                    break;
                case EStates.ICON_VISIBLE:
                    speed = 1f;
                    desiredPos = m_XPosOffscreenPartially;
                    StartCoroutine(DelayedStateChange(EStates.HIDDEN, 10f));
                    break;
                case EStates.HIDDEN:
                    speed = 1f;
                    desiredPos = m_XPosOffscreenTotally;
                    break;
            }
            if( instant ) {
                RT.anchoredPosition = new Vector2(desiredPos, RT.anchoredPosition.y);
                // An instant move to HIDDEN deactivates the object immediately instead of waiting
                // for a slide to finish.
                if( state == EStates.HIDDEN ) {
                    gameObject.SetActive(false);
                }
            } else {
                StartCoroutine(MoveToXPos(desiredPos, speed));
            }
        }

        private IEnumerator DelayedStateChange(EStates state, float duration) {
            yield return YieldersUtil.WaitForSeconds(duration);
            // ToggleState stops all coroutines, including this one, but this call is its last
            // step.
            ToggleState(state);
        }

        /// <summary>
        /// Lazily fetches and caches the RectTransform on first use.
        /// </summary>
        private RectTransform RT {
            get {
                if( m_RT == null ) {
                    m_RT = gameObject.GetComponent<RectTransform>();
                }
                return m_RT;
            }
        }

        private IEnumerator MoveToXPos(float x, float speed = 1f) {
            RectTransform tr = gameObject.GetComponent<RectTransform>();
            Vector3 initPos = tr.anchoredPosition;
            Vector3 targetPos = initPos;
            targetPos.x = x;
            // i grows by deltaTime * speed, so a slide lasts about 1/speed seconds: 0.5 s into
            // ALL_VISIBLE at speed 2, and 1 s for the other states.
            for( float i = 0f; i < 1f; i += Time.deltaTime * speed ) {
                tr.anchoredPosition = Vector3.Lerp(initPos, targetPos, i);
                yield return null;
            }
            // The loop ends before i reaches 1, so the final position is set exactly here.
            tr.anchoredPosition = targetPos;
            // Because ToggleState stops older slides, the state here is the one this slide was
            // started for.
            if( m_CurrentState == EStates.HIDDEN ) {
                LanguageManager.Instance.OnLanguageChanged -= HandleLanguageChange;
                gameObject.SetActive(false);
            }
        }
    }
}
