/*
 * Keeps each source value that lies inside [LowerBound, UpperBound] and replaces any other with
 * the nearer bound, in both batch forms and the single-point form. Each GetValue first lets the
 * source fill the output, then clamps in place.
 */
namespace LibNoise.Modifiers
{
	using System;
	using UnityEngine;

	///<summary>
	/// This noise module clamps the output value from a source module to the range set by
	/// SetBounds (-1 to 1 until then).
	/// </summary>
	public class ClampOutput : IModule
	{
		public ClampOutput(IModule sourceModule)
		{
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}

			SourceModule = sourceModule;
			LowerBound = -1.0f;
			UpperBound = 1.0f;
		}

		public IModule SourceModule { get; set; }
		public float LowerBound { get; private set; }
		public float UpperBound { get; private set; }

		public void SetBounds(float lowerBound, float upperBound)
		{
			LowerBound = lowerBound;
			UpperBound = upperBound;
		}

		/// <summary>
		/// Clamps only indices start to end - 1, the same span the source filled.
		/// </summary>
		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			SourceModule.GetValue (input, output, start, end);

			for (int i = start; i < end; ++i) {
				output[i] = Mathf.Clamp(output[i], LowerBound, UpperBound);
			}
		}

		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule.GetValue (input, output, ref context);
			// The bounds are read into locals once, not through the properties for every element.
			var lower = LowerBound;
			var upper = UpperBound;
			// Walks context.Count entries from output.Begin; with Begin 10 and Count 4 it clamps
			// Data[10] to Data[13].
			for(int begin = output.Begin, end = begin + context.Count; begin < end; begin++)
				output.Data[begin] = Mathf.Clamp(output.Data[begin], lower, upper);
		}

		public override double GetValue(double x, double y, double z)
		{
			double value = SourceModule.GetValue(x, y, z);
			// The same clamp in double precision: with bounds -1 and 1, a source value of 1.3
			// gives 1 and -0.2 stays -0.2.
			return value < LowerBound ? LowerBound : (value > UpperBound ? UpperBound : value);
		}
	}
}
