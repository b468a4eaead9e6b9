/*
 * Mount counterpart of PlayerMotorState: MountMotionType replaces MotionType, and a speed category
 * index replaces the flight elevation flag. Being a struct, it is copied on assignment, so changes
 * to a copy do not reach the stored state.
 */
using System;
using UnityEngine;

namespace ylands
{
    public enum MountMotionType
    {
        FREE_FALL,
        GROUNDED,
        SWIM,
        ANIMATION_LOCKED,
        BREAKING,
        REARING,
        BREAKING_BEFORE_THROW
    }

    public struct MountMotorState
    {
        public Vector3 Velocity;
        public MountMotionType Type;
        public int SpeedCategoryIndex;
        public float SwimHeight;
        public float FixedFrameFacingY;
        public SwimInfo SwimInfo;
        public float SwimYOffset;
        public float MoveStartTime;
        public bool bMoving;
    }
}
