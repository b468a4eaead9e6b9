using UnityEngine;

namespace ylands
{
    // Biome Heat Definition
    [DataVersion(0)]
    public class BiomeHeat
    {
        // Global heat definition that the biome inherits from
        [SerializeAsReference]
        [ReferenceEditor]
        public GlobalHeatDefinition GlobalDefinition;

        // Temperatures on the land
        public YearTemperature LandTemperature;

        // Temperatures at the sea
        public SeaTemperature SeaTemperature;

        public float LandTemperatureInSeaRatio;
        public float LandTemperatureInCaveRatio;

        // Returns temperature range in a month on the land
        public MonthTemperature GetMonthLandTemperature(int id, bool northernHemisphere)
        {
            // In the southern hemisphere the month is shifted by half a year, so January (0) reads
            // July (6). id must already be in 0..11 for the shift to stay valid.
            if(!northernHemisphere)
                id = (id + 6) % 12;
            return LandTemperature.GetMonthTemperature(id);
        }

        public float GetMonthSeaTemperature(int id, bool northernHemisphere)
        {
            // This uses the same half-year shift as the land temperatures.
            if (!northernHemisphere)
                id = (id + 6) % 12;
            return SeaTemperature.GetMonthTemperature(id);
        }

        /// <summary>
        /// Averages the December and January midpoints... more precisely, the midpoints of December
        /// and June, so it is independent of hemisphere. The result is truncated toward zero when
        /// cast to int.
        /// </summary>
        public int RepresentativeTemperature => (int)((LandTemperature.DecemberTemperature.Avg + LandTemperature.JuneTemperature.Avg) / 2);
    }    
}
