using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ylands;

namespace ylands.gui {
    /// <summary>
    /// Each playable sound in the sound effect list acts as have have this as a button for playing the sound.
    /// Sound version of the right click on the entry in object library listing will play the sound.
    /// </summary>
    public class YGUIEditorGLSoundDropDownEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

        public Image m_ImageMouse;
        public Image m_ImagePlay;


        public void OnPointerEnter(PointerEventData eventData) {
            m_ImageMouse.enabled = true;
            m_ImagePlay.enabled = true;
            // Polls for a right click each frame only while the pointer is over this entry;
            // leaving stops the polling.
            StartCoroutine(CheckForPlayClick());
        }

        public void OnPointerExit(PointerEventData eventData) {
            m_ImageMouse.enabled = false;
            m_ImagePlay.enabled = false;
            StopAllCoroutines();
        }

        IEnumerator CheckForPlayClick() {
            while (true) {
                if (Input.GetMouseButtonDown(1)) {
                    // The object name must hold at least five leading characters, then a number,
                    // then ":"; the number between is the clip index, so "Entry12:x" plays clip
                    // 12.
                    string name = gameObject.name.Substring(5, gameObject.name.Length - 5);
                    int i = name.IndexOf(":");
                    name = name.Substring(0, i);

                    int res = -1;
                    // Names whose middle part is not an integer are ignored.
                    if (int.TryParse(name, out res)) {
                        GetEntryScript().PlayClip(res, true);
                    }
                }
                yield return null;
            }
        }

        YGUIGLPanelElementArraySingleEntrySndPart GetEntryScript() {
            // Walks up from the parent to the first ancestor carrying the sound part script,
            // returning null when none exists.
            Transform t = transform;
            while (true) {
                t = t.parent;

                if (t == null) return null;

                YGUIGLPanelElementArraySingleEntrySndPart script = t.GetComponent<YGUIGLPanelElementArraySingleEntrySndPart>();

                if (script != null) {
                    return script;
                }
            }
        }
    }
}
