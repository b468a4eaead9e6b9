/*
 * Shows a key name in the sibling Text and rebuilds it whenever the language changes. Start caches
 * the Text, subscribes to the language manager's change event and runs the handler once, so the
 * text is filled at once; OnDestroy removes that subscription. The handler uses m_DirectKeycode
 * when it is set and the binding name otherwise, then optionally passes the result through a
 * format string.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands {
    [RequireComponent(typeof(Text))]
    public class YGUIKeybingText : MonoBehaviour
    {
        private Text textObject;
        public string m_KeybingName;
        public string m_TextToFormatWith;
        public bool m_IsSecondaryBinding;
        [Header("IF DIRECT KEYCODE SHOULD BE SHOWN")]
        public KeyCode m_DirectKeycode = KeyCode.None;

        private void Start() {
            textObject = GetComponent<Text>();
            LanguageManager mgr = LanguageManager.Instance;
            mgr.OnChangeLanguage += OnChangeLanguage;
            OnChangeLanguage(mgr);
        }

        private void OnDestroy() => LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;

        private void OnChangeLanguage(LanguageManager languageManager)
        {
            // With neither a binding name nor a direct keycode set, the handler returns early and
            // leaves whatever the Text already shows.
            if (string.IsNullOrEmpty(m_KeybingName) && m_DirectKeycode == KeyCode.None) {
                return;
            }

            string nameString = string.Empty;
            if( m_DirectKeycode != KeyCode.None ) {
                nameString = CTextTools.GetDirectKeycodeName(m_DirectKeycode);
            } else {
                nameString = CTextTools.ActionTrigerToControlString(m_KeybingName, true, true, m_IsSecondaryBinding);
            }

            if( !string.IsNullOrEmpty(m_TextToFormatWith) ) {
                // The format string receives the key name as {0}; for example, "Press {0}" with a
                // key name K becomes "Press K".
                nameString = string.Format(m_TextToFormatWith, nameString);
            }
            textObject.text = nameString;
        }
    }
}
