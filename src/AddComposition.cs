/*
 * Sums inputs A and B through LibNoise's Add module and gets both inputs through the build
 * context's cache. The node has no parameters of its own, so two Add nodes count as the same noise
 * exactly when their inputs match pairwise.
 */
using UnityEngine;

/// <summary>
/// one entry of all the models available.
/// </summary>
[EditorDisplayName("Add")]
public sealed class AddComposition : NoiseModifierDefinition
{
    public AddComposition()
    {
    }

    public override LibNoise.IModule CreateNoise(NoiseBuildContext builder)
    {
        LibNoise.IModule inputModuleA = builder.GetCachedOrCreate(Inputs[0]);
        LibNoise.IModule inputModuleB = builder.GetCachedOrCreate(Inputs[1]);

        return new LibNoise.Modifiers.Add(inputModuleA, inputModuleB);
    }

    private static NoiseCompositionInputDesc[] _descriptors = new[]
    {
        MakeDesc("A", false),
        MakeDesc("B", false)
    };

    public override NoiseCompositionInputDesc[] GetInputDescriptors()
    {
        return _descriptors;
    }

    public override bool GeneratesSameNoise(INoiseFactory other)
    {
        // A null other, or another node type, fails the cast and yields false.
        var otherCast = other as AddComposition;
        return otherCast != null
               && InputsMatch(otherCast);
    }
}
