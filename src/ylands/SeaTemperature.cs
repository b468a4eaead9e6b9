/*
 * Holds one sea temperature per month and returns it by zero-based month index. For the southern
 * hemisphere, BiomeHeat shifts the index by six months before calling GetMonthTemperature.
 */
using UnityEngine;

namespace ylands
{
    [DataVersion(0)]
    public struct SeaTemperature
    {
        public float JanuaryTemperature;
        public float FebruaryTemperature;
        public float MarchTemperature;
        public float AprilTemperature;
        public float MayTemperature;
        public float JuneTemperature;
        public float JulyTemperature;
        public float AugustTemperature;
        public float SeptemberTemperature;
        public float OctoberTemperature;
        public float NovemberTemperature;
        public float DecemberTemperature;

        /// <summary>
        /// Index 0 is January and 11 is December. For example, BiomeHeat's southern shift turns 11
        /// into (11 + 6) % 12 = 5, which returns JuneTemperature.
        /// </summary>
        public float GetMonthTemperature(int id)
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

            // Any other index logs an error and returns 0, which callers cannot tell apart from a
            // stored temperature of 0.
            Debug.LogError("Bad id of month");
            return 0;
        }
    }
}
