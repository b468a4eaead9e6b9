/// <summary>
/// Base of the noise sources sampled on the X and Z plane, the only inputs whose XZ frequency
/// YlandFractalityToXZInputScale scales.
/// </summary>
public abstract class XzNoiseSourceBase : INoiseFactory
{
    public string Name { get; set; }

    public abstract LibNoise.IModule CreateNoise(NoiseBuildContext create);
    public abstract bool GeneratesSameNoise(INoiseFactory other);
}
