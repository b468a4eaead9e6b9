/*
 * Defines a noise modifier that rescales its single XZ noise input horizontally, using a frequency
 * interpolated from the world's fractality setting. CreateNoise either multiplies the input's own
 * x and z scales or, if the input cannot be rescaled, wraps it in a ScaleInput.
 */
namespace ylands
{
    using UnityEngine;
    using LibNoise;
    using LibNoise.Modifiers;

    [EditorDisplayName("ApplyYlandFractality")]
    public class YlandFractalityToXZInputScale : NoiseModifierDefinition
    {
        /// <summary>
        /// There is a single input slot, "In".
        /// </summary>
        private static NoiseCompositionInputDesc[] _descs = new NoiseCompositionInputDesc[] {
            MakeDesc("In", false)
        };

        public double MinFrequency;
        public double MaxFrequency;

        public override bool GeneratesSameNoise(INoiseFactory other)
        {
            YlandFractalityToXZInputScale oth = other as YlandFractalityToXZInputScale;
            // Two definitions count as the same noise only with equal frequencies and matching
            // inputs.
            return oth != null && MinFrequency == oth.MinFrequency && MaxFrequency == oth.MaxFrequency && InputsMatch(oth);
        }

        public override IModule CreateNoise(NoiseBuildContext builder)
        {
            YlandNoiseBuildContext yBuilder = builder as YlandNoiseBuildContext;
            double fractality = 0.0;
            if (yBuilder != null) {
                if (yBuilder.Settings.mFractality != 0) {
                    // Maps the setting onto the interpolation factor. A setting of 11 gives (11 -
                    // 0.99) / 20 = 0.5005, so with frequencies 1 and 3 the result is about 2.001.
                    // A zero setting, or a builder that is not a YlandNoiseBuildContext, gives
                    // MinFrequency.
                    fractality = (yBuilder.Settings.mFractality - 0.99) / 20d;
                }
            }
            float f = (float) (MinFrequency + (MaxFrequency - MinFrequency) * fractality);

            bool hadCache = true;
            IModule noiseIn = builder.GetFromCache(Inputs[0]);
            if (noiseIn == null) {
                noiseIn = Inputs[0].CreateNoise(builder);
                hadCache = false;
            }
            IInputScalable scalable = noiseIn as IInputScalable;
            // A non-scalable input is wrapped, leaving y at scale 1. A freshly built input is
            // cached first, so other users share it.
            if (scalable == null) {
                if (!hadCache) {
                    builder.AddToCache(Inputs[0], noiseIn);
                }
                return new ScaleInput(noiseIn, f, 1d, f);
            }

            // A cached scalable input is rebuilt rather than rescaled. Changing its scales in
            // place would also alter every other user of the cached module.
            if (hadCache) {
                noiseIn = Inputs[0].CreateNoise(builder);
                scalable = noiseIn as IInputScalable;
            }

            double xScale, yScale, zScale;
            scalable.GetScales(out xScale, out yScale, out zScale);
            xScale *= f;
            zScale *= f;
            scalable.SetScales(xScale, yScale, zScale);
            return noiseIn;
        }

        public override NoiseCompositionInputDesc[] GetInputDescriptors()
        {
            return _descs;
        }

        public override bool InputSlotAcceptsFactory(int inputIndex, INoiseFactory factory)
        {
            // Only XZ noise sources may feed the input slot.
            return factory is XzNoiseSourceBase;
        }
    }
}
