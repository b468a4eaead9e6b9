/*
 * Shows either a gamepad hint image or a keyboard hint image, depending on the active controller
 * type, and turns a press of the chosen gamepad button into a SendMessage call. The first OnEnable
 * starts Init, which waits for CControls.Instance. Init then gives the gamepad image a
 * button-image component and a half-transparent outline, subscribes Refresh to controller-type
 * changes and refreshes once. Later enables only call Refresh.
 */
using UnityEngine;
using System.Collections;
using System;
using GamepadInput;
using UnityEngine.UI;
using ylands;

namespace ylands.gui
{
    /// <summary>
    /// Switches between active controller images.
    /// </summary>
    public class YGUIControllerImgSwitcher : MonoBehaviour {

        bool m_Inited = false;

        public GameObject m_GamepadImg;
        public GameObject m_KeyboardImg;
        public GamepadInput.GamePad.Button m_GamepadButton;
        YGUIGamepadButtonImage m_GamepadButtonImage;

        // Send event on button press:
        public GameObject m_EventListener = null;
        public string m_EventName = null;

        /// <summary>
        /// waits for CControls availability
        /// keyboard is default
        /// </summary>
        void OnEnable() {
            // If the object is deactivated before Init finishes, the coroutine stops and m_Inited
            // stays false, so the next enable starts Init again.
            if(!m_Inited)
                StartCoroutine(Init());
            else
                Refresh();
        }

        IEnumerator Init() {
            while(CControls.Instance==null)
                yield return null;

            // Once this is set, OnDestroy removes the Refresh subscription added below.
            m_Inited = true;

            if(m_GamepadImg!=null) {
                m_GamepadButtonImage = m_GamepadImg.GetComponent<YGUIGamepadButtonImage>();
                if(m_GamepadButtonImage == null)
                    m_GamepadButtonImage = m_GamepadImg.AddComponent<YGUIGamepadButtonImage>();
                m_GamepadButtonImage.SetType(m_GamepadButton, false);

                Outline outline = m_GamepadImg.GetComponent<Outline>();
                if(outline == null)
                    outline = m_GamepadImg.AddComponent<Outline>();
                outline.effectColor = new Color(0, 0, 0, 0.5f);
                outline.effectDistance = new Vector2(2, -2);
            }

            CControls.OnControllerTypeChanged+=Refresh;
            Refresh();
        }

        void Update() {
            // The message is sent only if the button went down this frame, the nearest parent
            // panel is active (or none exists), a listener is set and an event name is non-empty.
            if (GamePad.GetButtonDown(m_GamepadButton, GamePad.Index.Any) &&
                NoParentPanelOrPanelActive() &&
                m_EventListener && !String.IsNullOrEmpty(m_EventName)) {
                    m_EventListener.SendMessage(m_EventName, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Walks up from this object's own transform; the first CGUIPanel found decides the result,
        /// and with no panel at all the result is true.
        /// </summary>
        bool NoParentPanelOrPanelActive()  {
            // Find panel in parents 
            for(Transform t=this.transform; t!=null; t=t.parent) {
                var panel = t.GetComponent<CGUIPanel>();
                if(panel) {
                        return panel.IsActive;
                }
            }
            return true;
        }

        void OnDestroy() {
            if(m_Inited)
                CControls.OnControllerTypeChanged-=Refresh;
        }

        public void Refresh() {
            // Reads CControls.Instance directly, which Init has already waited for before it first
            // calls Refresh.
            bool isGamepadActive = CControls.Instance.ActiveControllerType==ControllerType.GAMEPAD;
            if(m_GamepadImg)
                m_GamepadImg.SetActive(isGamepadActive);
            if(m_KeyboardImg)
                m_KeyboardImg.gameObject.SetActive(!isGamepadActive);
        }
    }
}
