using UnityEngine;

namespace ylands.scripts
{
    /// <summary>
    /// _Count is 4, the number of values before it, None included.
    /// </summary>
    public enum SelectionPivotWidget
    {
        None,
        Translation,
        Rotation,
        Scale,

        _Count
    }
}
