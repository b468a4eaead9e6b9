/*
 * Answers every controller query with a fixed resting state: buttons read up, axes and triggers
 * return zero, and GetState returns a default GamepadState. Only GetKeycode computes a result,
 * mapping a button and controller index to the engine's joystick KeyCode.
 */
using UnityEngine;

namespace GamepadInput
{
    /// <summary>
    /// Reads the controllers. No controller is connected here: every button is up, every axis and
    /// trigger at rest. Each button still maps to the engine's joystick key code.
    /// </summary>
    public static class GamePad
    {
        /// <summary>
        /// NIL is the no-button value; GetKeycode returns KeyCode.None for it.
        /// </summary>
        public enum Button
        {
            A, B, Y, X, RightShoulder, LeftShoulder, RightStick, LeftStick, Back, Start, NIL
        }

        public enum Trigger
        {
            LeftTrigger, RightTrigger
        }

        public enum Axis
        {
            LeftStick, RightStick, Dpad
        }

        /// <summary>
        /// Any means any controller; One to Four are numbered from 1, which GetKeycode relies on
        /// when it subtracts 1.
        /// </summary>
        public enum Index
        {
            Any, One, Two, Three, Four
        }

        public static bool GetButton(Button button, Index controlIndex)
        {
            return false;
        }

        public static bool GetButtonDown(Button button, Index controlIndex)
        {
            return false;
        }

        public static bool GetButtonUp(Button button, Index controlIndex)
        {
            return false;
        }

        public static Vector2 GetAxis(Axis axis)
        {
            // Short form: any controller, no raw values, no dead zone.
            return GetAxis(axis, Index.Any, false, false);
        }

        public static Vector2 GetAxis(Axis axis, Index controlIndex, bool raw = false, bool deadZone = false)
        {
            return Vector2.zero;
        }

        public static float GetTrigger(Trigger trigger, Index controlIndex, bool raw = false)
        {
            return 0f;
        }

        public static GamepadState GetState(Index controlIndex, bool raw = false)
        {
            return new GamepadState();
        }

        /// <summary>
        /// Any controller's buttons are JoystickButton0 to 9, the first controller's
        /// Joystick1Button0 to 9, and so on; NIL has none.
        /// </summary>
        public static KeyCode GetKeycode(Button button, Index controlIndex = Index.Any)
        {
            int number;
            // number is the button's offset within one controller's block of key codes; X is 2 and
            // Y is 3, which differs from their enum order.
            switch (button)
            {
                case Button.A: number = 0; break;
                case Button.B: number = 1; break;
                case Button.X: number = 2; break;
                case Button.Y: number = 3; break;
                case Button.LeftShoulder: number = 4; break;
                case Button.RightShoulder: number = 5; break;
                case Button.Back: number = 6; break;
                case Button.Start: number = 7; break;
                case Button.LeftStick: number = 8; break;
                case Button.RightStick: number = 9; break;
                default: return KeyCode.None;
            }
            // Each controller's block starts 20 key codes after the previous one. For Index.Two,
            // first is Joystick1Button0 + 20, so Button.B gives Joystick1Button0 + 21, the
            // engine's Joystick2Button1.
            KeyCode first = controlIndex == Index.Any ? KeyCode.JoystickButton0 : KeyCode.Joystick1Button0 + 20 * ((int)controlIndex - 1);
            return first + number;
        }
    }
}
