using UnityEngine;
using UnityEngine.EventSystems;
using ylands.gui;

namespace ylands
{
    /// <summary>
    /// A trigger state tracker based on an AbstractKeyCode. The struct is an implementation detail meant to
    /// be used inside <see cref="TriggerState" />. It is should not be instantiated or manipulated directly.
    /// </summary>
    public struct TrackedKeyState
    {
        /// <summary>
        /// Time in seconds the key must be held down to be considered "pressed".
        /// </summary>
        private const float PRESS_THRESHOLD = 0.2f;

        /// <summary>
        /// Time in seconds after a key is pressed within which we accept a second press as double tap event.
        /// </summary>
        private const float DOUBLE_TAP_WINDOW = 0.3f;


        /// <summary>
        /// The key code. May be empty if unset.
        /// </summary>
        public AbstractKeyCode Key;

        /// <summary>
        /// Optional modifiers for use with this binding.
        /// </summary>
        public KeybindKeyModifier Modifier;

        /// <summary>
        /// Abstract event as produced by a controller or keyboard.
        /// </summary>
        public ActionTriggerEvent Event;

        /// <summary>
        /// Time when last pressed a key.
        /// </summary>
        private float _tDown;

        /// <summary>
        /// Time when last pressed a key. Used to note the initiation of a double tap event, as detecting the double
        /// tap itself is delayed by DOUBLE_TAP_WINDOW.
        /// </summary>
        private float _tLastDown;

        /// <summary>
        /// Set to true once the key has been held down at least PRESS_THRESHOLD; cleared when released.
        /// </summary>
        private bool _bPressed;


        /// <summary>
        /// Chaining to this() zeroes every field first, as a struct constructor must assign all
        /// fields before Reset is called on it.
        /// </summary>
        public TrackedKeyState(AbstractKeyCode code)
            : this()
        {
            Key = code;
            Reset();
        }


        /// <summary>
        /// Key is pressed at the moment.
        /// </summary>
        public bool State
        {
            // A negative _tDown is the "not held" marker, so -1 is reserved and never a valid
            // press time.
            get { return _tDown >= 0f; }
        }


        /// <summary>
        /// Forcibly reset the internal state. Used when changing bindings, resetting all bindings etc.
        /// </summary>
        public void Reset()
        {
            Event = ActionTriggerEvent.NONE;

            _tDown = -1f;
            _tLastDown = -1f;
            _bPressed = false;
        }


        /// <summary>
        /// Called by TriggerState instance. Calling order: first Poll, then query Event. `noAllOthers` means
        /// another binding with a subset of this one's key modifiers has been triggered.
        /// </summary>
        /// <returns>True if bindings produced normally, false if checking should continue.</returns>
        public bool Poll(int activeModifiersMask)
        {
            // An unset binding never produces events and never stops other bindings from being
            // checked.
            if (Key.IsEmpty)
            {
                return false;
            }

            Event = ActionTriggerEvent.NONE;

            var noAllOthers = false;

            var tFrame = Time.unscaledTime;
            // An ignored key is reset rather than left mid-press, so no late TAP or PRESS_END
            // fires once the UI lets go of it.
            var ignoreKeycode = IgnoreKeycode(Key);
            if (ignoreKeycode)
            {
                // reset & pass through
                Reset();
                return false;
            }

            // With Mask 2 and active mask 6 the binding matches because 2 & 6 == 2; a binding with
            // no modifiers matches only when no modifier is held at all.
            var modifiersActive = Modifier.Mask == 0
                ? activeModifiersMask == 0 // binding requires no modifiers -> active modifiers must be zero
                : (Modifier.Mask & activeModifiersMask) == Modifier.Mask; // 0 is a subset of all masks

            var down = Key.GetDown() & modifiersActive;
            var up = Key.GetUp() && State;
            var state = Key.GetState();

            // This catches a key that is already held when its modifiers become active, or a press
            // that was missed, and treats it as a fresh down.
            var downRaw = state & modifiersActive && !State;
            // This catches a release that Unity reported in a frame we did not see.
            var upRaw = !state && State;

            // A second down within 0.3 s of the previous one is a DOUBLE_TAP, so a quick tap-tap
            // never yields two DOWN events.
            if (down || downRaw)
            {
                // to initiate double tap tracking
                if (tFrame - _tLastDown < DOUBLE_TAP_WINDOW)
                {
                    Event = ActionTriggerEvent.DOUBLE_TAP;
                }
                else
                {
                    Event = ActionTriggerEvent.DOWN;
                    state = Key.GetState(); // delayed down event will initialize _t* trackers
                }

                // Both timestamps move forward, so a triple tap at 0.1 s spacing produces DOWN,
                // DOUBLE_TAP, DOUBLE_TAP.
                _tDown = _tLastDown = tFrame;
                noAllOthers = true;
            }
            else if (up || upRaw)
            {
                // Held at least 0.2 s ends a press; for example, down at 1.0 and up at 1.15 is a
                // TAP, while up at 1.25 is PRESS_END.
                if (tFrame - _tDown >= PRESS_THRESHOLD)
                {
                    Event = ActionTriggerEvent.PRESS_END;
                }
                else
                {
                    Event = ActionTriggerEvent.TAP;
                }

                _tDown = -1f;
                _bPressed = false;
                noAllOthers = true;
            }
            else if (_tDown > -1f && !_bPressed && tFrame - _tDown >= PRESS_THRESHOLD)
            {
                _bPressed = true;
                Event = ActionTriggerEvent.PRESS_START;
            }

            // Only DOWN, DOUBLE_TAP, TAP and PRESS_END stop the caller's check; PRESS_START lets
            // other bindings still be polled.
            return noAllOthers;
        }


        /// <summary>
        /// Should return true to ignore key for cursor events.
        /// </summary>
        private bool IgnoreKeycode(AbstractKeyCode abstractKey)
        {
            var ignoreKeycode = false;

            var keyCode = abstractKey.AsKeyCode();
            // A left click over UI is ignored only while a player character exists, so menus
            // without a character still get Mouse0.
            if (keyCode == KeyCode.Mouse0 && EventSystem.current.IsPointerOverGameObject() &&
                CGameModeManager.Instance != null && CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                // ignore mouse over UI elements
                ignoreKeycode = true;
            }
            else if (YGUICanvas.Instance != null && YGUICanvas.Instance.InputFieldActive)
            {
                // ignore input while inputfields are in focus
                if (keyCode == KeyCode.Return || keyCode == KeyCode.KeypadEnter || keyCode == KeyCode.UpArrow ||
                    keyCode == KeyCode.DownArrow || keyCode == KeyCode.RightArrow || keyCode == KeyCode.LeftArrow
                    || keyCode == KeyCode.Escape // need to pass escape to allow cancelling of editor copy selection
                )
                {
                    ignoreKeycode = false;
                }
                else
                {
                    ignoreKeycode = true;
                }
            }

            // This logs when a movement key is cut off in the middle of a hold.
            if (ignoreKeycode && State)
            {
                switch (keyCode)
                {
                    case KeyCode.A:
                    case KeyCode.D:
                    case KeyCode.S:
                    case KeyCode.W:
                        Debug.LogErrorFormat("ignoring key: {0}", keyCode);
                        break;
                }
            }

            return ignoreKeycode;
        }
    }
}
