/*
 * Builds a four-input node that hands inputs A, B, "B occupation" and "Transition" to a LibNoise
 * AddBlended module, together with four slider-bound thresholds and K. CreateNoise gets each input
 * through the build context, so a sub-graph that two nodes share is built only once.
 * GeneratesSameNoise compares all five parameters and then the inputs, which lets the context
 * reuse an existing module for an equal node.
 */
using UnityEngine;

/// <summary>
/// one entry of all the models available.
/// </summary>
[EditorDisplayName("AddBlended")]
public sealed class AddBlendedComposition : NoiseModifierDefinition
{
    [SliderEditor(0, 1)]
    public float Treshold1;

    [SliderEditor(0, 1)]
    public float Treshold2;

    [SliderEditor(0, 1)]
    public float Treshold3;

    [SliderEditor(0, 1)]
    public float Treshold4;

    [SliderEditor(0, 1)]
    public float K;

    public AddBlendedComposition()
    {
    }

    public override LibNoise.IModule CreateNoise(NoiseBuildContext builder)
    {
        // Slot order follows _descriptors, and the base constructor sizes Inputs from that array,
        // so Inputs has exactly four slots here.
        LibNoise.IModule inputModuleA = builder.GetCachedOrCreate(Inputs[0]);
        LibNoise.IModule inputModuleB = builder.GetCachedOrCreate(Inputs[1]);
        LibNoise.IModule inputModuleC = builder.GetCachedOrCreate(Inputs[2]);
        LibNoise.IModule inputModuleD = builder.GetCachedOrCreate(Inputs[3]);

        return new LibNoise.Modifiers.AddBlended(inputModuleA, inputModuleB, inputModuleC, inputModuleD, Treshold1, Treshold2, Treshold3, Treshold4, K);
    }

    /// <summary>
    /// This array is static, so it is initialised before any instance constructor runs; the base
    /// constructor can read its length from there.
    /// </summary>
    private static NoiseCompositionInputDesc[] _descriptors = new[]
    {
        MakeDesc("A", false),
        MakeDesc("B", false),
        MakeDesc("B occupation", false),
        MakeDesc("Transition", false)
    };

    public override NoiseCompositionInputDesc[] GetInputDescriptors()
    {
        return _descriptors;
    }

    public override bool GeneratesSameNoise(INoiseFactory other)
    {
        var otherCast = other as AddBlendedComposition;
        // Floats are compared with ==, so a NaN parameter never matches itself.
        return otherCast != null
               && otherCast.Treshold1 == Treshold1
               && otherCast.Treshold2 == Treshold2
               && otherCast.Treshold3 == Treshold3
               && otherCast.Treshold4 == Treshold4
               && otherCast.K == K
               && InputsMatch(otherCast);
    }
}
