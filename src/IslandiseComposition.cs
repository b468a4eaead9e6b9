/*
 * Wraps a single input module in an Islandise module. That module is configured from the context
 * seed, optional Yland settings, a base radius and steepness, a peak-count range, a peak radius
 * limit and min/max ranges for minor peaks. The inherited CreateNoise gets the input from the
 * cache first and then calls Wrap. GeneratesSameNoise compares all thirteen public fields plus the
 * inputs.
 */
using System;
using LibNoise.Modifiers;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// one entry of all the models available.
/// </summary>
[EditorDisplayName("Islandise")]
public sealed class IslandiseComposition : NoiseModifier1_1DefinitionBase
{
    /// <summary>
    /// PeakCountMin and PeakCountMax go to Islandise as an integer range, in that order.
    /// </summary>
    public int PeakCountMin;
    public int PeakCountMax;
    public float BaseRadius;
    public float Steepness;
    public float PerlinMultiplication;
    public float PerlinClampMin;
    public float PeakRadiusMax;

    /// <summary>
    /// The six minor-peak fields are passed as Min/Max pairs for base radius, steepness and height,
    /// in that order.
    /// </summary>
    public float MinorPeakBaseRadiusMin;
    public float MinorPeakBaseRadiusMax;
    public float MinorPeakSteepnessMin;
    public float MinorPeakSteepnessMax;
    public float MinorPeakHeightMin;
    public float MinorPeakHeightMax;

    public IslandiseComposition()
    {
    }

    public override LibNoise.IModule Wrap(LibNoise.IModule source, NoiseBuildContext builder)
    {
        // Any other context type leaves settings null, and Islandise then receives null.
        var yBuilder = builder as ylands.YlandNoiseBuildContext;
        var settings = yBuilder != null ? yBuilder.Settings : null;

        // The seed comes from the context, not from this definition, so GeneratesSameNoise leaves
        // it out. This holds because a context's cache only ever holds modules built with its own
        // readonly seed.
        return new LibNoise.Modifiers.Islandise(builder.Seed, settings, source, BaseRadius, Steepness,
            PeakCountMin, PeakCountMax, PeakRadiusMax, 
            MinorPeakBaseRadiusMin, MinorPeakBaseRadiusMax,
            MinorPeakSteepnessMin, MinorPeakSteepnessMax,
            MinorPeakHeightMin, MinorPeakHeightMax);
    }

    public override bool GeneratesSameNoise(INoiseFactory other)
    {
        var otherCast = other as IslandiseComposition;
        return otherCast != null
               && otherCast.PeakCountMin == PeakCountMin
               && otherCast.PeakCountMax == PeakCountMax
               && otherCast.BaseRadius == BaseRadius
               && otherCast.Steepness == Steepness
               && otherCast.PerlinMultiplication == PerlinMultiplication
               && otherCast.PerlinClampMin == PerlinClampMin
               && otherCast.PeakRadiusMax == PeakRadiusMax

               && otherCast.MinorPeakBaseRadiusMin == MinorPeakBaseRadiusMin
               && otherCast.MinorPeakBaseRadiusMax == MinorPeakBaseRadiusMax
               && otherCast.MinorPeakSteepnessMin == MinorPeakSteepnessMin
               && otherCast.MinorPeakSteepnessMax == MinorPeakSteepnessMax
               && otherCast.MinorPeakHeightMin == MinorPeakHeightMin
               && otherCast.MinorPeakHeightMax == MinorPeakHeightMax

               && InputsMatch(otherCast);
    }
}
