/// <summary>
/// Named builder of LibNoise modules from a build context that reports whether another factory
/// generates the same noise.
/// </summary>
public interface INoiseFactory {
	string Name { get; set; }
	
	LibNoise.IModule CreateNoise (NoiseBuildContext create);
	
	bool GeneratesSameNoise (INoiseFactory other);
}
