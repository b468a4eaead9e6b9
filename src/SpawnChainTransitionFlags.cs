/*
 * Bit flags choosing what a spawn-chain transition retains, drops or fades.
 */
using System;
using UnityEngine;
using Object = System.Object;

[Flags]
public enum SpawnChainTransitionFlags
{
    None = 0,
    RetainHp = 1<<0,
    SpawnDrop = 1<<1,
    Fade = 1<<2,
}
