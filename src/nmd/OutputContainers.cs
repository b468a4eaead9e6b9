/*
 * Defines five single-input output nodes. Each one wraps the module that its base class got from
 * the cache in a LibNoise modifier: Clamp, ScaleBias, Scale and Bias pass their own fields, and
 * ZeroToOne uses BiasScaleOutput with fixed Scale 0.5 and Bias 1.0. Every GeneratesSameNoise
 * checks that the other node has the same type, then compares its fields and inputs, so equal
 * nodes share one cached module. These class names repeat names in LibNoise.Modifiers. Inside
 * namespace nmd an unqualified name binds to the nmd class, so the Wrap methods must spell out the
 * LibNoise types in full.
 */
using LibNoise.Modifiers;
using UnityEngine;

namespace nmd
{
    /// <summary>
    /// one entry of all the models available.
    /// </summary>
    [EditorDisplayName("Clamp")]

    public sealed class ClampOutput : NoiseModifier1_1DefinitionBase
    {
        /// <summary>
        /// Min and Max are handed to SetBounds as given; this node applies no ordering check.
        /// </summary>
        public float Min;
        public float Max;

        public ClampOutput()
        {

        }

        public override LibNoise.IModule Wrap(LibNoise.IModule baseNoise, NoiseBuildContext parameters)
        {
            // This must be fully qualified, because a bare ClampOutput here would mean
            // nmd.ClampOutput.
            var modifier = new LibNoise.Modifiers.ClampOutput(baseNoise);
            modifier.SetBounds(Min, Max);
            return modifier;
        }

        public override bool GeneratesSameNoise(INoiseFactory other)
        {
            // Here the bare name refers to nmd.ClampOutput, which is the intended type check.
            var otherCast = other as ClampOutput;
            return otherCast != null
                && otherCast.Min == Min
                && otherCast.Max == Max
                && InputsMatch(otherCast);
        }
    }

    /// <summary>
    /// one entry of all the models available.
    /// </summary>
    [EditorDisplayName("ScaleBias")]

    public sealed class ScaleBiasOutput : NoiseModifier1_1DefinitionBase
    {
        public float Scale;
        public float Bias;


        public ScaleBiasOutput()
        {

        }

        public override LibNoise.IModule Wrap(LibNoise.IModule baseNoise, NoiseBuildContext parameters)
        {
            // The object initializer sets Scale and Bias after the constructor returns.
            return new LibNoise.Modifiers.ScaleBiasOutput(baseNoise) { Scale = Scale, Bias = Bias };
        }

        public override bool GeneratesSameNoise(INoiseFactory other)
        {
            var otherCast = other as ScaleBiasOutput;
            return otherCast != null
                && otherCast.Scale == Scale
                && otherCast.Bias == Bias
                && InputsMatch(otherCast);
        }
    }

    /// <summary>
    /// one entry of all the models available.
    /// </summary>
    [EditorDisplayName("ZeroToOne")]

    public sealed class ZeroToOneOutput : NoiseModifier1_1DefinitionBase
    {
        public ZeroToOneOutput()
        {

        }

        public override LibNoise.IModule Wrap(LibNoise.IModule baseNoise, NoiseBuildContext parameters)
        {
            // The constants are fixed, so any two ZeroToOne nodes with matching inputs are
            // equivalent.
            return new LibNoise.Modifiers.BiasScaleOutput(baseNoise) { Scale = 0.5f, Bias = 1.0f };
        }

        public override bool GeneratesSameNoise(INoiseFactory other)
        {
            var otherCast = other as ZeroToOneOutput;
            return otherCast != null
                && InputsMatch(otherCast);
        }
    }

    /// <summary>
    /// one entry of all the models available.
    /// </summary>
    [EditorDisplayName("Scale")]

    public sealed class ScaleOutput : NoiseModifier1_1DefinitionBase
    {
        public float Scale;

        public ScaleOutput()
        {

        }

        public override LibNoise.IModule Wrap(LibNoise.IModule baseNoise, NoiseBuildContext parameters)
        {
            // Scale goes in through the constructor, unlike ScaleBiasOutput, which uses property
            // setters.
            return new LibNoise.Modifiers.ScaleOutput(baseNoise, Scale);
        }

        public override bool GeneratesSameNoise(INoiseFactory other)
        {
            var otherCast = other as ScaleOutput;
            return otherCast != null
                && otherCast.Scale == Scale
                && InputsMatch(otherCast);
        }
    }

    /// <summary>
    /// one entry of all the models available.
    /// </summary>
    [EditorDisplayName("Bias")]

    public sealed class BiasOutput : NoiseModifier1_1DefinitionBase
    {
        public float Bias;

        public BiasOutput()
        {

        }

        public override LibNoise.IModule Wrap(LibNoise.IModule baseNoise, NoiseBuildContext parameters)
        {
            // Bias goes in through the constructor, so the module is configured as soon as it is
            // built.
            return new LibNoise.Modifiers.BiasOutput(baseNoise, Bias);
        }

        public override bool GeneratesSameNoise(INoiseFactory other)
        {
            var otherCast = other as BiasOutput;
            return otherCast != null
                && otherCast.Bias == Bias
                && InputsMatch(otherCast);
        }
    }
}
