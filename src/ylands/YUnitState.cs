using System.Collections.Generic;

namespace ylands
{
    /// <summary>
    /// List of basic unit attributes (fixed range).
    /// </summary>
    public static class YUnitState
    {
        // Public (internal)
        public const int _BEGIN = 0;

        /// <summary>
        /// Each index follows the previous one, so _END is 7.
        /// </summary>
        public const int BODY_HP = 0;
        public const int HUNGER = BODY_HP + 1;
        public const int THIRST = HUNGER + 1;
        public const int DIGESTION = THIRST + 1;
        public const int HYPOTHERMIA = DIGESTION + 1;
        public const int OVERHEAT = HYPOTHERMIA + 1;
        public const int SUFFOCATION = OVERHEAT + 1;

        // Always last
        public const int _END = SUFFOCATION + 1;
    }
}
