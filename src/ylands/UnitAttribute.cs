using System.Collections.Generic;

namespace ylands
{
    /// <summary>
    /// List of all possible unit attributes.
    /// </summary>
    public enum UnitAttribute
    {
        /// <summary>
        /// Holds a single attribute, so _COUNT is 1.
        /// </summary>
        _BEGIN = 0,

        // Public
        SPEED_FACTOR = _BEGIN,

        _END,
        _COUNT = _END - _BEGIN
    }
}
