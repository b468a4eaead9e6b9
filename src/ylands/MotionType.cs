/*
 * Byte-sized list of motion kinds; PlayerMotorState keeps one in its Type field.
 */
using UnityEngine;

namespace ylands
{
    public enum MotionType : byte
    {
        FREE_FALL,
        WALK,
        SWIM,
        FLY,
        RAGDOLL,
        ANIMATION_LOCKED,
        MOUNTED,
        OPERATING_MACHINE,
        CONTROLLING_VEHICLE
    }
}
