/*
 * Holds a Min/Max land temperature range for each month and returns one by zero-based month index.
 * BiomeHeat reads it through GetMonthLandTemperature and averages the December and June averages
 * to get RepresentativeTemperature.
 */
using UnityEngine;

namespace ylands
{
    // Struct containing temperature data for every month
    [DataVersion(0)]
    public struct YearTemperature
    {
        /// <summary>
        /// Each month is a MonthTemperature whose Avg is the midpoint of Min and Max.
        /// </summary>
        public MonthTemperature JanuaryTemperature;
        public MonthTemperature FebruaryTemperature;
        public MonthTemperature MarchTemperature;
        public MonthTemperature AprilTemperature;
        public MonthTemperature MayTemperature;
        public MonthTemperature JuneTemperature;
        public MonthTemperature JulyTemperature;
        public MonthTemperature AugustTemperature;
        public MonthTemperature SeptemberTemperature;
        public MonthTemperature OctoberTemperature;
        public MonthTemperature NovemberTemperature;
        public MonthTemperature DecemberTemperature;

        /// <summary>
        /// Index 0 maps to January and 11 to December. A southern-hemisphere call from BiomeHeat
        /// with id 0 arrives as 6 and returns JulyTemperature.
        /// </summary>
        public MonthTemperature GetMonthTemperature(int id)
        {
            switch (id)
            {
                case 0:
                    return JanuaryTemperature;
                case 1:
                    return FebruaryTemperature;
                case 2:
                    return MarchTemperature;
                case 3:
                    return AprilTemperature;
                case 4:
                    return MayTemperature;
                case 5:
                    return JuneTemperature;
                case 6:
                    return JulyTemperature;
                case 7:
                    return AugustTemperature;
                case 8:
                    return SeptemberTemperature;
                case 9:
                    return OctoberTemperature;
                case 10:
                    return NovemberTemperature;
                case 11:
                    return DecemberTemperature;
            }

            // An out-of-range index logs an error and returns a default range whose Min, Max and
            // Avg are all 0.
            Debug.LogError("Bad id of month");
            return new MonthTemperature();
        }
    }
}
