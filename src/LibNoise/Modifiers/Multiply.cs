/*
 * Multiplies the values of two source modules point by point, for a float array range, a context
 * batch or one double point. The batch paths let the first source write straight into the output
 * and the second into a scratch buffer, then multiply in place and free the scratch.
 */
namespace LibNoise.Modifiers
{
	using System;
	using UnityEngine;

	///<summary>
	/// This noise module outputs the product of the output values from two source noise modules.
	/// </summary>
	public class Multiply : IModule
	{
		public Multiply(IModule sourceModule1, IModule sourceModule2)
		{
			if (sourceModule1 == null || sourceModule2 == null)
			{
				throw new ArgumentNullException("Source modules must be provided.");
			}

			SourceModule1 = sourceModule1;
			SourceModule2 = sourceModule2;
		}

		public IModule SourceModule1 { get; set; }
		public IModule SourceModule2 { get; set; }

		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			// Sized like the output so the second source fills the same start-to-end indices.
			float[] scratchBuffer = Allocator.MallocArray<float>(output.Length);
			SourceModule1.GetValue(input, output, start, end);
			SourceModule2.GetValue(input, scratchBuffer, start, end);
			for (int i = start; i < end; ++i) {
				output[i] *= scratchBuffer[i];
			}
			Allocator.FreeArray(scratchBuffer);
		}

		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule1.GetValue (input, output, ref context);

			var scratchBuffer = context.AllocateTempOutput();
			SourceModule2.GetValue (input, scratchBuffer, ref context);

			for(int i = 0, c = context.Count; i < c; i++) {
				output.Data[output.Begin + i] *= scratchBuffer.Data[scratchBuffer.Begin + i];
			}
			context.FreeTempOutput(scratchBuffer);
		}

		public override double GetValue(double x, double y, double z)
		{
			// Example: values 0.5 and -0.4 give -0.2.
			return SourceModule1.GetValue(x, y, z) * SourceModule2.GetValue(x, y, z);
		}
	}
}
