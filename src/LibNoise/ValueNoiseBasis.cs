namespace LibNoise
{
	/// <summary>
	/// Base of the modules built on value noise: a pseudo-random value for each integer lattice
	/// point, the same for the same point and seed.
	/// </summary>
	public abstract class ValueNoiseBasis : IModule
	{
		const int XNoiseGen = 1619;
		const int YNoiseGen = 31337;
		const int ZNoiseGen = 6971;
		const int SeedNoiseGen = 1013;

		/// <summary>
		/// An integer from 0 to 2147483647.
		/// </summary>
		public static int IntValueNoise(int x, int y, int z, int seed)
		{
			unchecked
			{
				int n = (XNoiseGen * x + YNoiseGen * y + ZNoiseGen * z + SeedNoiseGen * seed) & 0x7fffffff;
				n = (n >> 13) ^ n;
				return (n * (n * n * 60493 + 19990303) + 1376312589) & 0x7fffffff;
			}
		}

		/// <summary>
		/// A value from -1 to 1.
		/// </summary>
		public static double ValueNoise(int x, int y, int z, int seed = 0)
		{
			return 1.0 - IntValueNoise(x, y, z, seed) / 1073741824.0;
		}
	}
}
