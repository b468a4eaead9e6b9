/*
 * Movement commands as bit flags, combined with | and tested with &.
 */
using System;

namespace ylands
{
    [FlagsAttribute]
    public enum MovementFlag : uint {
        NONE = 0,

        /// <summary>
        /// Flags start at bit 1; bit 0 and bits 16, 20 to 22 and 25 to 30 have no member.
        /// </summary>
        FORWARD = 1 << 1,
        BACK = 1 << 2,
        RIGHT = 1 << 3,
        LEFT = 1 << 4,

        ASCEND = 1 << 5,
        DESCEND = 1 << 6,

        /// <summary>
        /// Except humans
        /// </summary>
        JUMP = 1 << 7,

        /// <summary>
        /// Only for human
        /// </summary>
        FLY_ON = 1<<8,
        FLY_OFF = 1<<9,
        FLY_TOGGLE = 1 << 10,

        FLIGHT_STYLE_DEFAULT = 1 << 11,
        FLIGHT_STYLE_ALTERNATIVE = 1 << 12,
        FLIGHT_STYLE_TOGGLE = 1 << 13,

        /// move in relation to
        MOVE_RELATIVE_TO_FIXED_FRAME = 1 << 14,

        ALIGN_FACING_SLOWLY = 1 << 15,

        IS_FPS_CAMERA = 1 << 17,

        MOUNT_FASTER = 1 << 18,

        MOUNT_SLOWER = 1 << 19,

        IMMEDIATE_STOP = 1 << 23,

        VEHICLE_INERTIA = 1 << 24,
        /// <summary>
        /// Needs an unsigned shift because bit 31 is the sign bit of int and the enum's underlying
        /// type is uint.
        /// </summary>
        SKIP_MOVE = 1u << 31,

        /// <summary>
        /// ANDing a value with this mask keeps these eight bits and clears every other flag, for
        /// example JUMP or FLY_TOGGLE.
        /// </summary>
        MASK_ONLY_STATE = FORWARD | BACK | RIGHT | LEFT | ASCEND | DESCEND | MOVE_RELATIVE_TO_FIXED_FRAME | ALIGN_FACING_SLOWLY
    }
}
