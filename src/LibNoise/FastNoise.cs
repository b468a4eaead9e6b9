namespace LibNoise
{
	/// <summary>
	/// The fractal gradient noise that FastTurbulence2 displaces its input with: Perlin noise under
	/// the name its callers give it.
	/// </summary>
	public class FastNoise : Perlin
	{
	}
}
