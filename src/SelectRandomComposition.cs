/*
 * Chooses one of its inputs by weight and returns that input's module unwrapped. A nonzero
 * ForcedSelection indexes Inputs directly. Otherwise a FastRandom seeded from the context draws a
 * fraction, scales it by the weight sum, and takes the first input whose running weight total
 * exceeds the draw.
 */
using System;
using UnityEngine;

[EditorDisplayName("SelectRandom")]

public sealed class SelectRandomComposition : NoiseModifierDefinition
{
    [HideInEditor]
    public int[] Weights;

    public int ForcedSelection;

    public SelectRandomComposition()
    {
    }

    public override LibNoise.IModule CreateNoise(NoiseBuildContext builder)
    {
        // Zero means "pick randomly", so slot 0 can never be forced.
        if (ForcedSelection != 0)
            return builder.GetCachedOrCreate(Inputs[ForcedSelection]);

        float sumCount = 0f;

        foreach (int weight in Weights)
            sumCount += weight;

        var random = new FastRandom(builder.Seed);
        // For example, with Weights {1,3} the sum is 4, and a draw of 0.5 gives selection 2. The
        // first total, 1, is not above 2; the second, 4, is, so Inputs[1] is chosen.
        float selection = random.randomIntAbs(100000) / 100000.0f * sumCount;

        float cumulative = 0f;
        for (int i = 0; i < Weights.Length; i++)
        {
            cumulative += Weights[i];

            if (cumulative > selection)
                return builder.GetCachedOrCreate(Inputs[i]);
        }

        // This is reached when no running total exceeds the selection, for example when all
        // weights are zero: the sum is 0, the selection is 0, and 0 > 0 never holds.
        throw new Exception("bad weight setup");
    }

    public override NoiseCompositionInputDesc[] GetInputDescriptors()
    {
        // Descriptors follow the current Inputs length and are named In1, In2, and so on.
        var descs = new NoiseCompositionInputDesc[Inputs != null ? Inputs.Length : 0];

        for (int i = 0; i < descs.Length; i++)
        {
           descs[i] = MakeDesc("In" + (i + 1), false);
        }
        return descs;
    }

    public override bool GeneratesSameNoise(INoiseFactory other)
    {
        var otherCast = other as SelectRandomComposition;
        return otherCast != null 
            && EqualUtil.Array(Weights, otherCast.Weights)
            && InputsMatch(otherCast);
    }
}
