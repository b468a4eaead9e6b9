/*
 * Builds one small noise graph and checks how NoiseBuildContext turns it into modules. In the
 * graph, a Perlin leaf is scaled by 2, biased by 0.5 and clamped to [-1, 1], then multiplied by a
 * second Perlin leaf. One test compares the built values across equal and different seeds, against
 * a hand computation from a plain Perlin, and between the per-point and batched paths. The other
 * test sends the definition through XML serialization and checks that the copy builds the same
 * noise.
 */
using LibNoise;
using UnityEngine;
using Xunit;

// Noise graphs as the height map generators build them: definitions resolved through a
// NoiseBuildContext whose seed reaches the generators.
public class NoiseTests
{
    /// <summary>
    /// Its module is a Perlin seeded from the build context, and any two PerlinLeaf instances count
    /// as the same noise whatever their Label.
    /// </summary>
    public sealed class PerlinLeaf : INoiseFactory
    {
        public string Label;
        string INoiseFactory.Name { get { return Label; } set { Label = value; } }
        public IModule CreateNoise(NoiseBuildContext create) { return new Perlin { Seed = create.Seed }; }
        public bool GeneratesSameNoise(INoiseFactory other) { return other is PerlinLeaf; }
    }

    static INoiseFactory Graph()
    {
        var scaleBias = new nmd.ScaleBiasOutput { Scale = 2f, Bias = 0.5f };
        scaleBias.Inputs[0] = new PerlinLeaf();
        var clamp = new nmd.ClampOutput { Min = -1f, Max = 1f };
        clamp.Inputs[0] = scaleBias;
        var multiply = new MultiplyComposition();
        multiply.Inputs[0] = clamp;
        multiply.Inputs[1] = new PerlinLeaf();
        return multiply;
    }

    static readonly Vector3[] Points =
    {
        new Vector3(0.3f, 0f, 0.7f), new Vector3(12.5f, 3f, -4.25f), new Vector3(-7.1f, 0.5f, 99.9f), new Vector3(250f, -20f, 3.3f),
    };

    [Fact]
    public void SameSeedGivesSameNoiseThroughBothPaths()
    {
        IModule first = new NoiseBuildContext(7).GetCachedOrCreate(Graph());
        IModule again = new NoiseBuildContext(7).GetCachedOrCreate(Graph());
        IModule otherSeed = new NoiseBuildContext(8).GetCachedOrCreate(Graph());
        var perlin = new Perlin { Seed = 7 };

        var batch = new float[Points.Length];
        var context = new ModuleComputeContext(Points.Length);
        // The batched path writes one value per point into batch from index 0, and the root
        // context is disposed after the call.
        first.GetValue(new ModuleInput(Points, 0), new ModuleOutput(batch, 0), ref context);
        context.DisposeRootContext();

        bool differs = false;
        for (int i = 0; i < Points.Length; i++)
        {
            var p = Points[i];
            double value = first.GetValue(p.x, p.y, p.z);
            double raw = perlin.GetValue(p.x, p.y, p.z);
            Assert.Equal(value, again.GetValue(p.x, p.y, p.z));
            // Both leaves take seed 7, so the expected value is clamp(raw*2+0.5, -1, 1)*raw. For
            // example, raw 0.2 gives 0.9*0.2 = 0.18.
            Assert.Equal(Mathf.Clamp((float)raw * 2f + 0.5f, -1f, 1f) * raw, value, 5);
            // Batched values are floats, so they are compared only to 4 decimal places.
            Assert.Equal((float)value, batch[i], 4);
            // Seed 8 has to differ at only one of the four points.
            differs |= value != otherSeed.GetValue(p.x, p.y, p.z);
        }
        Assert.True(differs);
    }

    [Fact]
    public void DefinitionsComeBackFromXmlAsTheSameNoise()
    {
        // The copy is read back as object and cast to INoiseFactory.
        var copy = (INoiseFactory)ylands.persistence.XmlPersistence.CloneViaSerialization<object>(Graph());

        Assert.NotNull(copy);
        Assert.True(copy.GeneratesSameNoise(Graph()));
        IModule original = new NoiseBuildContext(3).GetCachedOrCreate(Graph());
        IModule restored = new NoiseBuildContext(3).GetCachedOrCreate(copy);
        foreach (var p in Points)
            Assert.Equal(original.GetValue(p.x, p.y, p.z), restored.GetValue(p.x, p.y, p.z));
    }
}
