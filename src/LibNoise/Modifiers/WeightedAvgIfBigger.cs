/*
 * Blends an added module into a base module only where Blends allows it, which here is where the
 * added value is strictly greater. Combine makes that choice for each point. The batch paths write
 * the base into the output and the added values into scratch, then combine in place.
 * WeightedAvgIfSmaller overrides only Blends.
 */
namespace LibNoise.Modifiers
{
	using System;
	using UnityEngine;

	///<summary>
	/// This noise module outputs the base module's value, except where the added module's value is
	/// bigger: there it outputs their weighted average,
	/// Output = Base * BaseWeight + Added * (1 - BaseWeight).
	/// </summary>
	public class WeightedAvgIfBigger : IModule
	{
		public WeightedAvgIfBigger(IModule baseModule, float baseWeight, IModule addedModule)
		{
			if (baseModule == null || addedModule == null)
			{
				throw new ArgumentNullException("Source modules must be provided.");
			}

			BaseModule = baseModule;
			BaseWeight = baseWeight;
			AddedModule = addedModule;
		}

		public IModule BaseModule { get; set; }
		public IModule AddedModule { get; set; }
		public float BaseWeight { get; set; }

		/// <summary>
		/// Whether the added value takes part at a point.
		/// </summary>
		protected virtual bool Blends(double baseValue, double addedValue)
		{
			// Equal values do not blend, so the base value is kept.
			return addedValue > baseValue;
		}

		double Combine(double baseValue, double addedValue)
		{
			// Example: BaseWeight 0.25, base 0.2 and added 0.6 give 0.2*0.25 + 0.6*0.75 = 0.5.
			// With added 0.1, the base 0.2 is returned.
			return Blends(baseValue, addedValue) ? baseValue * BaseWeight + addedValue * (1.0 - BaseWeight) : baseValue;
		}

		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			float[] scratchBuffer = Allocator.MallocArray<float>(output.Length);
			// The base must fill the output before the loop, which reads it back as the base
			// value.
			BaseModule.GetValue(input, output, start, end);
			AddedModule.GetValue(input, scratchBuffer, start, end);
			for (int i = start; i < end; ++i) {
				output[i] = (float)Combine(output[i], scratchBuffer[i]);
			}
			Allocator.FreeArray(scratchBuffer);
		}

		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			BaseModule.GetValue (input, output, ref context);

			var scratchBuffer = context.AllocateTempOutput();
			AddedModule.GetValue (input, scratchBuffer, ref context);

			for(int i = 0, c = context.Count; i < c; i++) {
				output.Data[output.Begin + i] = (float)Combine(output.Data[output.Begin + i], scratchBuffer.Data[scratchBuffer.Begin + i]);
			}
			context.FreeTempOutput(scratchBuffer);
		}

		public override double GetValue(double x, double y, double z)
		{
			return Combine(BaseModule.GetValue(x, y, z), AddedModule.GetValue(x, y, z));
		}
	}
}
