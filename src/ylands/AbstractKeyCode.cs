/*
 * Packs every bindable control into one int so bindings compare, hash and store the same way:
 * KeyCode values keep their own numbers, and gamepad triggers are shifted above all of them. The
 * query methods decode that int back into a trigger, a gamepad button or a plain KeyCode, then
 * read input from the matching source.
 */
using System;
using GamepadInput;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// One bindable control as a single code: the engine's KeyCode values (keys, mouse and joystick
    /// buttons, 0 is none), then the gamepad triggers and D-pad directions from 510 on, so codes
    /// 0 to 515 cover every control.
    /// </summary>
    public struct AbstractKeyCode
    {
        /// <summary>
        /// One past the last KeyCode (Joystick8Button19 = 509).
        /// </summary>
        private const int GamepadTriggerBase = 510;

        /// <summary>
        /// Zero is KeyCode.None, the empty binding, which default(AbstractKeyCode) also holds.
        /// </summary>
        private readonly int _code;

        /// <summary>
        /// Accepts any int without range checks, so it round-trips a value taken from AsCode.
        /// </summary>
        public AbstractKeyCode(int code)
        {
            _code = code;
        }

        public AbstractKeyCode(KeyCode keyCode)
        {
            _code = (int)keyCode;
        }

        public AbstractKeyCode(GamepadTrigger trigger)
        {
            // Trigger index 2, for example, becomes code 512.
            _code = GamepadTriggerBase + (int)trigger;
        }

        public AbstractKeyCode(AbstractKeyCode other)
        {
            _code = other._code;
        }

        public static implicit operator AbstractKeyCode(KeyCode keyCode)
        {
            return new AbstractKeyCode(keyCode);
        }

        /// <summary>
        /// Equality and hashing use the code alone, and with the implicit KeyCode conversion a
        /// binding compares directly against a KeyCode.
        /// </summary>
        public static bool operator ==(AbstractKeyCode a, AbstractKeyCode b)
        {
            return a._code == b._code;
        }

        public static bool operator !=(AbstractKeyCode a, AbstractKeyCode b)
        {
            return a._code != b._code;
        }

        public override bool Equals(object obj)
        {
            return obj is AbstractKeyCode && ((AbstractKeyCode)obj)._code == _code;
        }

        public override int GetHashCode()
        {
            return _code;
        }

        public bool IsEmpty
        {
            get { return _code == (int)KeyCode.None; }
        }

        public int AsCode()
        {
            return _code;
        }

        /// <summary>
        /// KeyCode.None for the gamepad triggers.
        /// </summary>
        public KeyCode AsKeyCode()
        {
            return _code < GamepadTriggerBase ? (KeyCode)_code : KeyCode.None;
        }

        public GamepadTrigger? AsGamepadTrigger()
        {
            // Only codes from 510 up to 510 plus the trigger count decode, so a higher code is
            // neither a trigger nor a KeyCode.
            if (_code >= GamepadTriggerBase && _code < GamepadTriggerBase + (int)GamepadTrigger._COUNT)
                return (GamepadTrigger)(_code - GamepadTriggerBase);
            return null;
        }

        public GamePad.Button? AsGamepadButton()
        {
            // Only joystick-button KeyCodes below the trigger base can be gamepad buttons, and the
            // scan returns the first button whose any-pad keycode equals this code, or null.
            if (_code < (int)KeyCode.JoystickButton0 || _code >= GamepadTriggerBase)
                return null;
            foreach (GamePad.Button button in Enum.GetValues(typeof(GamePad.Button)))
            {
                if ((int)GamePad.GetKeycode(button, GamePad.Index.Any) == _code)
                    return button;
            }
            return null;
        }

        /// <summary>
        /// Held this frame.
        /// </summary>
        public bool GetState()
        {
            GamepadTrigger? trigger = AsGamepadTrigger();
            // Triggers are read from GamepadTriggerState, because AsKeyCode yields KeyCode.None
            // for them.
            if (trigger != null)
                return GamepadTriggerState.Get(trigger.Value);
            return !IsEmpty && Input.GetKey(AsKeyCode());
        }

        /// <summary>
        /// Went down this frame.
        /// </summary>
        public bool GetDown()
        {
            GamepadTrigger? trigger = AsGamepadTrigger();
            // Down means held now but not held in the last recorded trigger state, and GetUp
            // mirrors this for release.
            if (trigger != null)
                return GamepadTriggerState.Get(trigger.Value) && !GamepadTriggerState.GetLast(trigger.Value);
            // The empty check keeps KeyCode.None from reaching Input.
            return !IsEmpty && Input.GetKeyDown(AsKeyCode());
        }

        /// <summary>
        /// Went up this frame.
        /// </summary>
        public bool GetUp()
        {
            GamepadTrigger? trigger = AsGamepadTrigger();
            if (trigger != null)
                return !GamepadTriggerState.Get(trigger.Value) && GamepadTriggerState.GetLast(trigger.Value);
            return !IsEmpty && Input.GetKeyUp(AsKeyCode());
        }

        /// <summary>
        /// The control's name as the bindings panel shows it.
        /// </summary>
        public string GetRepName()
        {
            GamepadTrigger? trigger = AsGamepadTrigger();
            // Triggers are checked first, then gamepad buttons, so a joystick button shows its
            // gamepad name rather than its KeyCode name.
            if (trigger != null)
                return trigger.Value.ToString();
            GamePad.Button? button = AsGamepadButton();
            if (button != null)
                return button.Value.ToString();
            return AsKeyCode().ToString();
        }
    }
}
