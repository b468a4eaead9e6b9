/*
 * Each value's number matches the angle in its name; no constraint uses 360.
 */
using UnityEngine;

namespace ylands
{
    public enum PortAngleConstraint
    {
        ANGLE_120 = 120,
        ANGLE_NO_CONSTRAINT = 360
    }
}
