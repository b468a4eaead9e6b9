namespace LibNoise.Modifiers
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Random = System.Random;

	///<summary>
	/// This noise module shapes the output value from a source module into islands: the value is
	/// multiplied by the island mask, which is 0 far from every ylands centre and rises towards the
	/// peaks. Each centre of the settings (or the origin without settings) has a main peak of
	/// BaseRadius and Steepness and a seeded number of minor peaks around it, within PeakRadiusMax,
	/// their radius, steepness and height drawn from the given ranges; a centre's
	/// IslandiseHeightMultiplier scales its peaks. A peak of height h, radius r and steepness s
	/// gives h * (1 - d / r)^s at distance d (0 past r); the mask is the largest of them.
	/// </summary>
	public class Islandise : IModule
	{
		struct Peak
		{
			public float X;
			public float Z;
			public float Radius;
			public float Steepness;
			public float Height;
		}

		readonly Peak[] _peaks;

		public Islandise(int seed, ylands.YlandSettings settings, IModule sourceModule, float baseRadius, float steepness,
			int peakCountMin, int peakCountMax, float peakRadiusMax,
			float minorPeakBaseRadiusMin, float minorPeakBaseRadiusMax,
			float minorPeakSteepnessMin, float minorPeakSteepnessMax,
			float minorPeakHeightMin, float minorPeakHeightMax)
		{
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}
			SourceModule = sourceModule;

			var rng = new Random(seed);
			var peaks = new List<Peak>();
			var centers = settings != null && settings.mYlandCenters != null && settings.mYlandCenters.Length > 0
				? settings.mYlandCenters
				: new[] { new ylands.YlandCenter(Vector2.zero) };
			foreach (var center in centers)
			{
				float multiplier = center.IslandiseHeightMultiplier;
				peaks.Add(new Peak { X = center.Position.x, Z = center.Position.y, Radius = baseRadius, Steepness = steepness, Height = multiplier });
				int count = rng.Next(peakCountMin, System.Math.Max(peakCountMin, peakCountMax) + 1);
				for (int i = 0; i < count; i++)
				{
					double angle = rng.NextDouble() * 2.0 * Math.PI;
					double distance = rng.NextDouble() * peakRadiusMax;
					peaks.Add(new Peak
					{
						X = center.Position.x + (float)(System.Math.Cos(angle) * distance),
						Z = center.Position.y + (float)(System.Math.Sin(angle) * distance),
						Radius = Range(rng, minorPeakBaseRadiusMin, minorPeakBaseRadiusMax),
						Steepness = Range(rng, minorPeakSteepnessMin, minorPeakSteepnessMax),
						Height = Range(rng, minorPeakHeightMin, minorPeakHeightMax) * multiplier
					});
				}
			}
			_peaks = peaks.ToArray();
		}

		public IModule SourceModule { get; set; }

		static float Range(Random rng, float min, float max)
		{
			return min + (float)rng.NextDouble() * (max - min);
		}

		public float GetMask(double x, double z)
		{
			float mask = 0f;
			for (int i = 0; i < _peaks.Length; i++)
			{
				double dx = x - _peaks[i].X;
				double dz = z - _peaks[i].Z;
				double fraction = 1.0 - Math.Sqrt(dx * dx + dz * dz) / _peaks[i].Radius;
				if (fraction > 0.0)
				{
					mask = Mathf.Max(mask, _peaks[i].Height * (float)System.Math.Pow(fraction, _peaks[i].Steepness));
				}
			}
			return mask;
		}

		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			SourceModule.GetValue (input, output, start, end);

			for (int i = start; i < end; ++i) {
				output[i] *= GetMask(input[i].x, input[i].z);
			}
		}

		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule.GetValue (input, output, ref context);
			for(int i = 0, c = context.Count; i < c; i++) {
				Vector3 point = input.Data[input.Begin + i];
				output.Data[output.Begin + i] *= GetMask(point.x, point.z);
			}
		}

		public override double GetValue(double x, double y, double z)
		{
			return SourceModule.GetValue(x, y, z) * GetMask(x, z);
		}
	}
}
