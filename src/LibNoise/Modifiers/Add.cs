/*
 * Adds two source modules point by point through three entry points. The array path fills two
 * Allocator scratch buffers and sums them into output. The context path lets the first source
 * write straight into output and adds the second from a temporary slice. The scalar path returns
 * 0.0 when either source is null.
 */
namespace LibNoise.Modifiers
{
	using System.Linq;
	using UnityEngine;
	
	///<summary>
	/// This noise module outputs the addition of the output values from two source noise modules.
	/// </summary>
	public class Add : IModule
	{
		public Add(IModule sourceModule1, IModule sourceModule2)
		{
			if (sourceModule1 == null || sourceModule2 == null)
			{
				Debug.LogError("Source modules must be provided.");
				return;
			}

			SourceModule1 = sourceModule1;
			SourceModule2 = sourceModule2;
		}

		public IModule SourceModule1 { get; set; }
		public IModule SourceModule2 { get; set; }

		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			// Both buffers span the whole output length, so index i over start..end lines up
			// across all three arrays.
			float[] scratchBuffer = Allocator.MallocArray<float>(output.Length);
			float[] scratchBuffer2 = Allocator.MallocArray<float>(output.Length);
			SourceModule1.GetValue(input, scratchBuffer, start, end);
			SourceModule2.GetValue(input, scratchBuffer2, start, end);
			for (int i = start; i < end; ++i) {
				output[i] = scratchBuffer[i] + scratchBuffer2[i];
			}
			Allocator.FreeArray(scratchBuffer);
			Allocator.FreeArray(scratchBuffer2);
		}
		
		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule1.GetValue (input, output, ref context);
			
			var scratchBuffer = context.AllocateTempOutput();
			SourceModule2.GetValue (input, scratchBuffer, ref context);
			
			var olength = context.Count;
			// Each slice has its own offset. With Count 3, output.Begin 6 and scratch Begin 12,
			// output.Data[6..8] gains scratch Data[12..14].
			for(int i = 0, c = olength; i < c; i++) {
				output.Data[output.Begin + i] += scratchBuffer.Data[scratchBuffer.Begin + i];
			}
			context.FreeTempOutput(scratchBuffer);
		}
		
		
		public override double GetValue(double x, double y, double z)
		{
			if (SourceModule1 == null || SourceModule2 == null)
			{
				return 0.0;
			}

			return SourceModule1.GetValue(x, y, z) + SourceModule2.GetValue(x, y, z);
		}
	}
}
