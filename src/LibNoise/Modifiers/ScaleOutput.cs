/*
 * Multiplies a source module's values by Scale after the source has written them, in place for the
 * batch paths.
 */
namespace LibNoise.Modifiers
{
	using System;
	using UnityEngine;

	///<summary>
	/// This noise module multiplies the output value from a source module by a scale:
	/// Output' = Output * Scale
	/// </summary>
	public class ScaleOutput : IModule
	{
		public ScaleOutput(IModule sourceModule, float scale)
		{
			// A null source is rejected only here, because the SourceModule setter does no such
			// check.
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}

			SourceModule = sourceModule;
			Scale = scale;
		}

		public IModule SourceModule { get; set; }
		public float Scale { get; set; }

		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			SourceModule.GetValue (input, output, start, end);

			for (int i = start; i < end; ++i) {
				output[i] *= Scale;
			}
		}

		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule.GetValue (input, output, ref context);
			// Scale is read once before the loop, so every point in the batch gets the same
			// factor.
			var scale = Scale;
			for(int begin = output.Begin, end = begin + context.Count; begin < end; begin++)
				output.Data[begin] *= scale;
		}

		public override double GetValue(double x, double y, double z)
		{
			// Example: a source value of 0.4 with Scale 2.5 gives 1.0.
			return SourceModule.GetValue(x, y, z) * Scale;
		}
	}
}
