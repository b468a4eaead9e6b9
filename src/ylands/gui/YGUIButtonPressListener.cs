/*
 * Turns a gamepad button, d-pad direction or key press into a UI action. It either clicks the
 * Button on m_EventListener or sends that object the message m_EventName. CheckForPress is called
 * from outside; it fires only when the listener is active, its extra conditions pass and the
 * nearest parent panel is active. Held gamepad input can repeat, throttled by two delays.
 * RegisterHint and UnregisterHint show or remove this control's hint in YGUIGeneralControlHint,
 * depending on the current controller type. A change of controller type clears IsActive unless
 * m_AlwaysActive forbids it.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.gui;

namespace ylands.gui
{
    public class YGUIButtonPressListener : MonoBehaviour
    {
        public bool m_AlwaysActive = true;	// when set, the active flag cannot be switched off
        public bool m_Active;
        public bool m_ActiveWhenButtonSelected;
        public string m_HintDbId;
        public GamepadInput.GamePad.Button m_GamepadButton;
        public YGUIGeneralControlHint.ENonButtonGamepadControl m_GamepadNonButton;
        public bool m_ListenForGamepad = true;
        public bool m_ListenForKeysAndMouse;
        public KeyCode m_Button = KeyCode.Space;
        public GameObject m_EventListener;
        public bool m_SimulateEventGOClick;		// alternative to calling message below
        public bool m_CallWhilePressed;
        /// <summary>
        /// Hold-repeat delays in seconds of real time. m_MinDelayFirst applies only between the
        /// first and second call of one hold; m_MinDelayBetweenCalls applies to all others.
        /// </summary>
        public float m_MinDelayBetweenCalls;
        public float m_MinDelayFirst;
        public string m_EventName;
        public bool m_CheckIfValidWhenOnContent = true;
        public string m_ValidityCheckCondName;
        public string m_ValidityCheckGeneralCondName;
        public bool m_DeactivateOnControllerChange = true;

        /// <summary>
        /// Set each time an event is actually dispatched. It is read by the hold-repeat throttle.
        /// </summary>
        float m_LastTimeCalled;
        /// <summary>
        /// Counts the calls fired during the current hold. It resets to 0 when the input is
        /// released or the panel is inactive.
        /// </summary>
        int m_SubsequentCalls;

        void Awake()
        {
            // Without an explicit listener, events go to this object itself.
            if (m_EventListener == null)
            {
                m_EventListener = gameObject;
            }
        }

        void Start()
        {
            // The event is static, so OnDestroy must remove the handler or it would keep being
            // called after this object is gone.
            CControls.OnControllerTypeChanged += HandleControlChange;
        }

        void OnDestroy()
        {
            CControls.OnControllerTypeChanged -= HandleControlChange;
        }

        public void CheckForPress()
        {
            bool buttonPressed = false;
            if (m_Active)
            {
                // Checked before any input is read, so a blocked listener neither fires nor
                // updates the repeat counter.
                if (!AdditionalConditionsToBecomeActiveMet())
                {
                    return;
                }

                // Gamepad listening takes precedence. Keys and mouse are only checked when
                // m_ListenForGamepad is off.
                if (m_ListenForGamepad)
                {
                    if (m_CallWhilePressed)
                    {
                        // With NONE the named gamepad button is read; any other value reads the
                        // d-pad direction instead. Any connected pad counts.
                        bool gamepadHeld = ((m_GamepadNonButton == YGUIGeneralControlHint.ENonButtonGamepadControl.NONE && GamepadInput.GamePad.GetButton(m_GamepadButton, GamepadInput.GamePad.Index.Any)) || (m_GamepadNonButton != YGUIGeneralControlHint.ENonButtonGamepadControl.NONE && GamepadNonButtonHeld()));

                        if (gamepadHeld && NoParentPanelOrPanelActive())
                        {
                            // Example with m_MinDelayFirst 0.5 and m_MinDelayBetweenCalls 0.1: a
                            // hold fires once, waits more than 0.5 s for the second call, then
                            // fires every 0.1 s or more. The very first call of a hold only needs
                            // 0.1 s since the last dispatch.
                            if (((m_SubsequentCalls == 1) && (Time.realtimeSinceStartup - m_LastTimeCalled > m_MinDelayFirst)) ||
                                ((m_SubsequentCalls != 1) && (Time.realtimeSinceStartup - m_LastTimeCalled > m_MinDelayBetweenCalls)))
                            {
                                buttonPressed = true;
                                m_SubsequentCalls = m_SubsequentCalls + 1;
                            }
                        }
                        else
                        {
                            // Releasing the input, or losing the active panel, restarts the hold
                            // so the next press fires as a fresh first call.
                            m_SubsequentCalls = 0;
                        }
                    }
                    else
                    {
                        // Only the frame the input goes down counts here, so holding fires once.
                        bool gamepadDown = ((m_GamepadNonButton == YGUIGeneralControlHint.ENonButtonGamepadControl.NONE && GamepadInput.GamePad.GetButtonDown(m_GamepadButton, GamepadInput.GamePad.Index.Any)) || (m_GamepadNonButton != YGUIGeneralControlHint.ENonButtonGamepadControl.NONE && GamepadNonButtonPressed()));
                        if (gamepadDown && NoParentPanelOrPanelActive())
                        {
                            buttonPressed = true;
                        }

                    }
                }
                else if (m_ListenForKeysAndMouse)
                {
                    if (Input.GetKeyDown(m_Button) && NoParentPanelOrPanelActive())
                    {
                        buttonPressed = true;
                    }
                }

                if (buttonPressed)
                {
                    // With no listener nothing is dispatched and m_LastTimeCalled stays unchanged,
                    // but the repeat counter has still advanced.
                    if (m_EventListener)
                    {
                        m_LastTimeCalled = Time.realtimeSinceStartup;
                        if (m_SimulateEventGOClick)
                        {
                            // A listener without a Button component gets no click.
                            Button b = m_EventListener.GetComponent<Button>();
                            if (b)
                            {
                                b.onClick.Invoke();
                            }
                        }
                        else if (!string.IsNullOrEmpty(m_EventName))
                        {
                            // DontRequireReceiver makes a missing method silently ignored. An
                            // empty event name sends nothing.
                            m_EventListener.SendMessage(m_EventName, SendMessageOptions.DontRequireReceiver);
                        }

                    }
                }
            }
        }

        bool GamepadNonButtonHeld()
        {
            // Maps the d-pad choice to a trigger and reads whether it is held. NONE and other
            // values return false.
            switch (m_GamepadNonButton)
            {
                case YGUIGeneralControlHint.ENonButtonGamepadControl.DPAD_DOWN:
                    return new AbstractKeyCode(GamepadTrigger.DpadDown).GetState();

                case YGUIGeneralControlHint.ENonButtonGamepadControl.DPAD_UP:
                    return new AbstractKeyCode(GamepadTrigger.DpadUp).GetState();

                case YGUIGeneralControlHint.ENonButtonGamepadControl.DPAD_LEFT:
                    return new AbstractKeyCode(GamepadTrigger.DpadLeft).GetState();

                case YGUIGeneralControlHint.ENonButtonGamepadControl.DPAD_RIGHT:
                    return new AbstractKeyCode(GamepadTrigger.DpadRight).GetState();
                default:
                    return false;
            }
        }

        bool GamepadNonButtonPressed()
        {
            // Same mapping as GamepadNonButtonHeld, but true only on the frame the direction goes
            // down.
            switch (m_GamepadNonButton)
            {
                case YGUIGeneralControlHint.ENonButtonGamepadControl.DPAD_DOWN:
                    return new AbstractKeyCode(GamepadTrigger.DpadDown).GetDown();

                case YGUIGeneralControlHint.ENonButtonGamepadControl.DPAD_UP:
                    return new AbstractKeyCode(GamepadTrigger.DpadUp).GetDown();

                case YGUIGeneralControlHint.ENonButtonGamepadControl.DPAD_LEFT:
                    return new AbstractKeyCode(GamepadTrigger.DpadLeft).GetDown();

                case YGUIGeneralControlHint.ENonButtonGamepadControl.DPAD_RIGHT:
                    return new AbstractKeyCode(GamepadTrigger.DpadRight).GetDown();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checking routine.
        /// On YGUISlotContent it calls to the equal function which checks per name of the action. If there is no YGUISlotContent on this game object the content check passes.
        /// </summary>
        public bool AdditionalConditionsToBecomeActiveMet()
        {
            if (m_ActiveWhenButtonSelected)
            {
                // With no focused object this check passes; it fails only when some other object
                // has focus.
                if (YGUIMenuItemSelector.FocusedObject != null && YGUIMenuItemSelector.FocusedObject.gameObject != gameObject)
                {
                    return false;
                }
            }

            if (m_CheckIfValidWhenOnContent)
            {
                // Only objects carrying YGUISlotContent are checked. Others pass.
                YGUISlotContent itemSlotContent = gameObject.GetComponent<YGUISlotContent>();
                if (itemSlotContent != null)
                {
                    if (!itemSlotContent.ButtonListenerValidForEvent(m_ValidityCheckCondName))
                    {
                        return false;
                    }
                }
            }

            // Runs even when m_CheckIfValidWhenOnContent is off.
            if (!GeneralConditionMet(m_ValidityCheckGeneralCondName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is an extra check if the button is meant to be activated in combination with IsActive property and the additional conditions by external functions.
        /// </summary>
        private bool GeneralConditionMet(string genConditionName)
        {
            // Only "OpenContainerNotEmpty" is checked: it needs an open active container with at
            // least one item. Any other name, including null or empty, passes.
            switch (genConditionName)
            {
                case "OpenContainerNotEmpty":
                    ContainerModule container = g.CharPanel.ActiveContainer;
                    if (container == null || !container.IsOpen)
                    {
                        return false;
                    }

                    if (container.Content.Count <= 0)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        public void SetupGamepadControl(GamepadInput.GamePad.Button button, YGUIGeneralControlHint.ENonButtonGamepadControl nongamepadButton, string hint,
                       GameObject listener, string eventName)
        {
            m_GamepadButton = button;
            m_GamepadNonButton = nongamepadButton;
            m_HintDbId = hint;

            // Configured listeners are always active and gamepad-only. m_ListenForGamepad keeps
            // its current value.
            m_Active = true;
            m_AlwaysActive = true;
            m_ListenForKeysAndMouse = false;
            m_DeactivateOnControllerChange = true;

            m_EventListener = listener;
            m_EventName = eventName;
        }

        public void RegisterHint()
        {
            // Without a hint id there is nothing to register or remove.
            if (string.IsNullOrEmpty(m_HintDbId))
            {
                return;
            }

            YGUIGeneralControlHint generalControlHint = YGUIGeneralControlHint.Instance as YGUIGeneralControlHint;
            if (generalControlHint != null)
            {
                // Turning the listener off removes its hint on the next registration pass.
                if (!m_Active)
                {
                    UnregisterHint();
                    return;
                }

                // An active listener on an inactive object leaves any existing registration as it
                // is.
                if (!gameObject.activeInHierarchy || !m_Active)
                {
                    return;
                }

                // On a gamepad only gamepad hints are shown. A listener that only listens for keys
                // registers nothing while a gamepad is in use.
                if (CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD)
                {
                    if (m_ListenForGamepad)
                    {
                        if (!string.IsNullOrEmpty(m_HintDbId))
                        {
                            if (m_GamepadNonButton != YGUIGeneralControlHint.ENonButtonGamepadControl.NONE)
                            {
                                generalControlHint.RegisterGamepadNonButtonControl(m_HintDbId, m_GamepadNonButton, gameObject, false);
                            }
                            else
                            {
                                generalControlHint.RegisterGamepadControl(m_HintDbId, m_GamepadButton, gameObject, false);
                            }
                        }
                        else
                        {
                            Debug.Log("null dbg hint for listener" + this);
                        }
                    }
                }
                else if (m_ListenForKeysAndMouse)
                {
                    // Keys and mouse register their KeyCode hint.
                    generalControlHint.RegisterControl(m_HintDbId, m_Button, gameObject, false);
                }
            }
        }

        public void UnregisterHint()
        {
            YGUIGeneralControlHint generalControlHint = YGUIGeneralControlHint.Instance as YGUIGeneralControlHint;
            if (generalControlHint != null)
            {
                // Removal is keyed by this object and the hint id.
                generalControlHint.UnRegisterControl(gameObject, m_HintDbId);
            }
        }

        /// <summary>
        /// Checks for a CGUIPanel on this or a parent GameObject and compares it with the active panel.
        /// </summary>
        bool NoParentPanelOrPanelActive()
        {
            // Walks up from this object. The nearest CGUIPanel alone decides; panels further up
            // are not looked at. With no panel at all the check passes.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CGUIPanel panel = t.GetComponent<CGUIPanel>();
                if (panel)
                {
                    return panel.IsActive;
                }
            }
            return true;
        }

        void HandleControlChange()
        {
            if (m_DeactivateOnControllerChange)
            {
                // With m_AlwaysActive set, the IsActive setter ignores this.
                IsActive = false;
            }
        }

        public bool IsActive
        {
            get { return m_Active; }
            set
            {
                if (m_Active == value)
                {
                    return;
                }
                // Turning on is always allowed; turning off is refused for always-active
                // listeners.
                if (!value && m_AlwaysActive)
                {
                    return;
                }

                m_Active = value;
                if (CGUIPanel.s_ActivePanel != null)
                {
                    // refresh button hints immediately
                    CGUIPanel.s_ActivePanel.RefreshButtonHints();
                }
            }
        }
    }
}
