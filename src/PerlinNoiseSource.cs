/// <summary>
/// Perlin noise sampled on the X and Z plane (the input's y is not used), seeded by the build
/// context.
/// </summary>
[EditorDisplayName("Perlin")]
public sealed class PerlinNoiseSource : XzNoiseSourceBase
{
    public double Frequency = 1.0;
    public double Lacunarity = 2.0;
    public int OctaveCount = 6;
    public double Persistence = 0.5;

    public PerlinNoiseSource()
    {
    }

    public override LibNoise.IModule CreateNoise(NoiseBuildContext create)
    {
        var perlin = new LibNoise.Perlin
        {
            Frequency = Frequency,
            Lacunarity = Lacunarity,
            OctaveCount = OctaveCount,
            Persistence = Persistence,
            Seed = create.Seed
        };
        perlin.SetScales(1.0, 0.0, 1.0);
        return perlin;
    }

    public override bool GeneratesSameNoise(INoiseFactory other)
    {
        var otherCast = other as PerlinNoiseSource;
        return otherCast != null
               && otherCast.Frequency == Frequency
               && otherCast.Lacunarity == Lacunarity
               && otherCast.OctaveCount == OctaveCount
               && otherCast.Persistence == Persistence;
    }
}
