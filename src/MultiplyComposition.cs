/*
 * Multiplies inputs A and B through LibNoise's Multiply module and gets both inputs through the
 * build context's cache. With no parameters of its own, the node matches another Multiply node
 * only when their inputs match pairwise.
 */
using UnityEngine;

/// <summary>
/// one entry of all the models available.
/// </summary>
[EditorDisplayName("Multiply")]
public sealed class MultiplyComposition : NoiseModifierDefinition
{
    public MultiplyComposition()
    {
    }

    public override LibNoise.IModule CreateNoise(NoiseBuildContext builder)
    {
        LibNoise.IModule inputModuleA = builder.GetCachedOrCreate(Inputs[0]);
        LibNoise.IModule inputModuleB = builder.GetCachedOrCreate(Inputs[1]);

        return new LibNoise.Modifiers.Multiply(inputModuleA, inputModuleB);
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
        // A null other, or another node type, makes the cast fail and the method return false.
        var otherCast = other as MultiplyComposition;
        return otherCast != null
               && InputsMatch(otherCast);
    }
}
