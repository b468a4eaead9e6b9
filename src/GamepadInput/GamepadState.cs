/*
 * Holds one snapshot of a gamepad's input as public fields: a flag per button and d-pad direction,
 * float trigger values, and Vector2 positions for both sticks and the d-pad, starting at false or
 * zero.
 */
using UnityEngine;

namespace GamepadInput
{
    public class GamepadState
    {
        public bool A;

        public bool B;

        public bool X;

        public bool Y;

        public bool Start;

        public bool Back;

        public bool Left;

        public bool Right;

        public bool Up;

        public bool Down;

        public bool LeftStick;

        public bool RightStick;

        public bool RightShoulder;

        public bool LeftShoulder;

        public float LeftTrigger;

        public float RightTrigger;

        public Vector2 LeftStickAxis = Vector2.zero;

        public Vector2 rightStickAxis = Vector2.zero;

        public Vector2 dPadAxis = Vector2.zero;
    }
}
