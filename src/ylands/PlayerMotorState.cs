/*
 * Per-player motor state; being a struct, assigning it copies every field, so changes to a copy
 * leave the stored state as it was.
 */
using System;
using UnityEngine;

namespace ylands
{
    public struct PlayerMotorState
    {
        public bool bMouseControlsFlightElevation;
        public Vector3 Velocity;
        public MotionType Type;
        public float SwimHeight; // standing height
        public float FixedFrameFacingY;
        public SwimInfo SwimInfo;
        public float SwimYOffset;
        public float MoveStartTime;
        public bool bMoving;
    }
}
