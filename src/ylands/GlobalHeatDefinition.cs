/*
 * Holds the tunable heat parameters that HeatSimulation reads and that do not depend on biome.
 * They cover player comfort ranges and heat-loss speeds in air and water, and the hours of the
 * daily minimum and maximum temperature. They also give altitude and sea-depth temperature steps,
 * and coefficients for heat from held items and nearby sources. Reference bindings are serialized
 * through a reference codec keyed by the global heat definition type.
 */
using System;

using ylands.persistence;

namespace ylands {

    [DataVersion(0)]
    public class GlobalHeatDefinition : DataDefinition {
        [Editor(Group="Player")]
        public float ComfortMinTemperatureAir = 14;
        [Editor(Group="Player")]
        public float ComfortMinTemperatureWater = 20;
        [Editor(Group="Player")]
        public float ComfortMaxTemperatureAir = 35;
        [Editor(Group="Player")]
        public float ComfortMaxTemperatureWater = 35;
        [Editor(Group="Player")]
        public float LoosingTemperatureSpeedAir = 2;
        [Editor(Group="Player")]
        public float LoosingTemperatureSpeedWater = 20;
        [TimeRateEditorAttribute(Group="Player")]
        public float MaxHealthLoseS = 2;
        [Editor(Group="Time")]
        public float MaxTemperatureHour = 14;
        [Editor(Group="Time")]
        public float MinTemperatureHour = 2;
        /// <summary>
        /// HeatSimulation subtracts this height above sea level before it counts altitude steps.
        /// </summary>
        [Editor(Group="Altitude")]
        public float AltitudeHeightNoEffectM = 10;
        /// <summary>
        /// Added once for each full AltitudeTemperatureDropM metres above the no-effect height.
        /// With the defaults, 30 m gives (30-10)/8 = 2 steps, which is -4 C.
        /// </summary>
        [Editor(Group="Altitude")]
        public float AltitudeTemperatureDropC = -2;
        [Editor(Group="Altitude")]
        public float AltitudeTemperatureDropM = 8;
        /// <summary>
        /// Applied for each whole metre below the no-effect depth. With the defaults, a height of
        /// -5 m gives (int)(-5+2) = -3, so -1 * 3 = -3 C.
        /// </summary>
        [Editor(Group="Sea")]
        public float SeaDepthTemperatureDropPerMetreC = -1;
        [Editor(Group="Sea")]
        public float SeaDepthTemperatureNoEffectM = 2;
        [Editor(Group="Heat source")]
        public float ActiveItemHeatSourceCoef = 0.01f;
        [Editor(Group="Heat source")]
        public float SpawnChainHeatSourceCoef = 0.1f;
        /// <summary>
        /// Multiplies a source's EffectRadius to give the reach of its ambient heat.
        /// </summary>
        [Editor(Group="Heat source")]
        public float SpawnChainHeatSourceDistCoef = 5;

        protected static ylands.persistence.XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
            // Any binding other than SerializeAsReference throws.
            if(pa is SerializeAsReferenceAttribute)
                return MakeReferenceXmlCodec(DataDefinitionType.GLOBAL_HEAT_DEFINITION);
            throw new Exception($"no codec for binding of type {pa.GetType()}");
        }

        public sealed override DataDefinitionType Type { get { return DataDefinitionType.GLOBAL_HEAT_DEFINITION; } }

    }

}
