/*
 * Combines a "Base" and an "Added" input through LibNoise's WeightedAvgIfSmaller module, passing
 * BaseWeight between the two modules. Both inputs come through the build context's cache. Two such
 * nodes match when BaseWeight and the inputs are equal.
 */
using UnityEngine;

/// <summary>
/// one entry of all the models available.
/// </summary>
[EditorDisplayName("WeightedAvgIfSmaller")]
public sealed class WeightedAvgIfSmallerComposition : NoiseModifierDefinition
{
    /// <summary>
    /// The editor presents this as a slider from 0 to 1.
    /// </summary>
    [SliderEditor(0, 1)]
    public float BaseWeight;

    public WeightedAvgIfSmallerComposition()
    {
    }

    public override LibNoise.IModule CreateNoise(NoiseBuildContext builder)
    {
        LibNoise.IModule inputModuleA = builder.GetCachedOrCreate(Inputs[0]);
        LibNoise.IModule inputModuleB = builder.GetCachedOrCreate(Inputs[1]);

        return new LibNoise.Modifiers.WeightedAvgIfSmaller(inputModuleA, BaseWeight, inputModuleB);
    }

    private static NoiseCompositionInputDesc[] _descriptors = new[]
    {
        MakeDesc("Base", false),
        MakeDesc("Added", false)
    };

    public override NoiseCompositionInputDesc[] GetInputDescriptors()
    {
        return _descriptors;
    }

    public override bool GeneratesSameNoise(INoiseFactory other)
    {
        var otherCast = other as WeightedAvgIfSmallerComposition;
        // BaseWeight is compared with float ==, so only an exact match reuses a cached module.
        return otherCast != null
               && BaseWeight == otherCast.BaseWeight
               && InputsMatch(otherCast);
    }
}
