using UnityEngine;

namespace LibNoise
{
	/// <summary>
	/// Fractal gradient (Perlin) noise: OctaveCount octaves of coherent gradient noise, each at
	/// Lacunarity times the frequency and Persistence times the amplitude of the one before, each
	/// with its own seed. Values lie about -1 to 1. The input is scaled per axis by SetScales and
	/// then by Frequency.
	/// </summary>
	public class Perlin : IModule, IInputScalable
	{
		const int XNoiseGen = 1619;
		const int YNoiseGen = 31337;
		const int ZNoiseGen = 6971;
		const int SeedNoiseGen = 1013;
		const int ShiftNoiseGen = 8;

		/// <summary>
		/// The twelve edge directions of a cube, as unit vectors, one picked per lattice point.
		/// </summary>
		static readonly double[] Gradients =
		{
			1, 1, 0, -1, 1, 0, 1, -1, 0, -1, -1, 0,
			1, 0, 1, -1, 0, 1, 1, 0, -1, -1, 0, -1,
			0, 1, 1, 0, -1, 1, 0, 1, -1, 0, -1, -1,
		};
		static readonly double GradientLength = System.Math.Sqrt(2.0);

		double scaleX = 1.0;
		double scaleY = 1.0;
		double scaleZ = 1.0;

		public Perlin()
		{
			Frequency = 1.0;
			Lacunarity = 2.0;
			OctaveCount = 6;
			Persistence = 0.5;
			NoiseQuality = NoiseQuality.Standard;
			Seed = 0;
		}

		public double Frequency { get; set; }
		public double Lacunarity { get; set; }
		public NoiseQuality NoiseQuality { get; set; }
		public int OctaveCount { get; set; }
		public double Persistence { get; set; }
		public int Seed { get; set; }

		public void SetScales(double x, double y, double z)
		{
			scaleX = x;
			scaleY = y;
			scaleZ = z;
		}

		public void GetScales(out double x, out double y, out double z)
		{
			x = scaleX;
			y = scaleY;
			z = scaleZ;
		}

		public override void GetValue(Vector3[] input, float[] output, int start, int end)
		{
			for (int i = start; i < end; i++)
			{
				output[i] = (float)GetValue(input[i].x, input[i].y, input[i].z);
			}
		}

		public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			for (int i = 0, count = context.Count; i < count; i++)
			{
				Vector3 point = input.Data[input.Begin + i];
				output.Data[output.Begin + i] = (float)GetValue(point.x, point.y, point.z);
			}
		}

		/// <summary>
		/// The noise on the plane y = 0.
		/// </summary>
		public double GetValue(double x, double z)
		{
			return GetValue(x, 0.0, z);
		}

		public override double GetValue(double x, double y, double z)
		{
			x *= scaleX * Frequency;
			y *= scaleY * Frequency;
			z *= scaleZ * Frequency;
			double value = 0.0;
			double persistence = 1.0;
			for (int octave = 0; octave < OctaveCount; octave++)
			{
				value += GradientCoherentNoise(x, y, z, unchecked(Seed + octave), NoiseQuality) * persistence;
				x *= Lacunarity;
				y *= Lacunarity;
				z *= Lacunarity;
				persistence *= Persistence;
			}
			return value;
		}

		/// <summary>
		/// Gradient noise at a point: the eight lattice corners around it contribute their
		/// gradient's ramp, blended by the point's eased place inside the cell.
		/// </summary>
		public static double GradientCoherentNoise(double x, double y, double z, int seed, NoiseQuality quality)
		{
			int x0 = (int)System.Math.Floor(x), y0 = (int)System.Math.Floor(y), z0 = (int)System.Math.Floor(z);
			double xs = x - x0, ys = y - y0, zs = z - z0;
			if (quality == NoiseQuality.Standard)
			{
				xs = SCurve3(xs);
				ys = SCurve3(ys);
				zs = SCurve3(zs);
			}
			else if (quality == NoiseQuality.High)
			{
				xs = SCurve5(xs);
				ys = SCurve5(ys);
				zs = SCurve5(zs);
			}
			double a0 = LinearInterpolate(GradientNoise(x, y, z, x0, y0, z0, seed), GradientNoise(x, y, z, x0 + 1, y0, z0, seed), xs);
			double a1 = LinearInterpolate(GradientNoise(x, y, z, x0, y0 + 1, z0, seed), GradientNoise(x, y, z, x0 + 1, y0 + 1, z0, seed), xs);
			double b0 = LinearInterpolate(GradientNoise(x, y, z, x0, y0, z0 + 1, seed), GradientNoise(x, y, z, x0 + 1, y0, z0 + 1, seed), xs);
			double b1 = LinearInterpolate(GradientNoise(x, y, z, x0, y0 + 1, z0 + 1, seed), GradientNoise(x, y, z, x0 + 1, y0 + 1, z0 + 1, seed), xs);
			return LinearInterpolate(LinearInterpolate(a0, a1, ys), LinearInterpolate(b0, b1, ys), zs);
		}

		/// <summary>
		/// The ramp of the lattice point's gradient at the point; scaled so values reach about -1
		/// to 1.
		/// </summary>
		static double GradientNoise(double fx, double fy, double fz, int ix, int iy, int iz, int seed)
		{
			int index;
			unchecked
			{
				index = XNoiseGen * ix + YNoiseGen * iy + ZNoiseGen * iz + SeedNoiseGen * seed;
				index ^= index >> ShiftNoiseGen;
			}
			index = ((index & 0xff) % 12) * 3;
			double dot = Gradients[index] * (fx - ix) + Gradients[index + 1] * (fy - iy) + Gradients[index + 2] * (fz - iz);
			return dot / GradientLength * 2.12;
		}
	}
}
