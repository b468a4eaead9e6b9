/*
 * One input-to-output mapping point for a curve, both stored as doubles.
 */
using System;

namespace LibNoise.Modifiers
{
    public struct CurveControlPoint
    {
        public Double Input;
        public Double Output;
    }
}
