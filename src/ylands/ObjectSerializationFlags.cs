/*
 * Bit flags that adjust object serialization; they combine with |, and None, zero, sets no flag.
 */
using System;

namespace ylands
{
    /// <summary>
    /// Flags influencing object serialization.
    /// </summary>
    [FlagsAttribute]
    public enum ObjectSerializationFlags
    {
        None = 0,
        SubobjectsAsReferences = 1 << 0,
        ClearUids = 1 << 1,
        MpReplicate = 1 << 2,
        SaveLoad = 1 << 3
    }
}
