/*
 * Combinable bit flags; no member is zero, so an empty combination has no name.
 */
using System;

namespace ylands
{
    [FlagsAttribute]
    public enum SpawnChainTransitionFlags
    {
        SpawnDrop=0x01,
        RetainHp=0x02,
        Fade=0x04
    }
}
