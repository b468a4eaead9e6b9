using UnityEngine;

namespace ylands
{
    // Temperature range of a month
    [DataVersion(0)]
    public struct MonthTemperature
    {
        public float Min;
        public float Max;

        /// <summary>
        /// Midpoint of the range. For example, Min -2 and Max 8 give 3.
        /// </summary>
        public float Avg => (Min + Max) / 2;
    }
}
