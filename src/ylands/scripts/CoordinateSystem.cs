/*
 * Object, value zero, is the default over World.
 */
using System;

namespace ylands.scripts
{
    public enum CoordinateSystem
    {
        Object,

        World
    }
}
