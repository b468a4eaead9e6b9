using UnityEngine;

namespace ylands
{
    /// <summary>
    /// The explicit numbers in the comments only hold while this order stays unchanged.
    /// </summary>
    public enum SnapSide
    {
        Bottom, // 0
        Top, // 1
        Left, // 2
        Right, // 3
        Front, // 4
        Back, // 5

        // Used when default side is not known
        None = 6
    }
}
