/*
 * Scales each input point per axis before passing it to one source module, whose output comes back
 * unchanged. The batch paths build a scaled copy of the points, hand it to the source and free it,
 * while the single-point path scales the doubles directly.
 */
namespace LibNoise.Modifiers
{
	using System;
	using UnityEngine;

	///<summary>
	/// This noise module scales the input point before the source module reads it:
	/// Output(x, y, z) = Source(x * ScaleX, y * ScaleY, z * ScaleZ)
	/// </summary>
	public class ScaleInput : IModule
	{
		public ScaleInput(IModule sourceModule, double scaleX, double scaleY, double scaleZ)
		{
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}

			SourceModule = sourceModule;
			ScaleX = scaleX;
			ScaleY = scaleY;
			ScaleZ = scaleZ;
		}

		public IModule SourceModule { get; set; }
		public double ScaleX { get; set; }
		public double ScaleY { get; set; }
		public double ScaleZ { get; set; }

		Vector3 Scale(Vector3 point)
		{
			// Each product is rounded to float to fit a Vector3, so batch results can differ
			// slightly from the double-point GetValue.
			return new Vector3((float)(point.x * ScaleX), (float)(point.y * ScaleY), (float)(point.z * ScaleZ));
		}

		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			var scaled = Allocator.MallocArray<Vector3>(input.Length);
			for (int i = start; i < end; ++i) {
				scaled[i] = Scale(input[i]);
			}
			SourceModule.GetValue (scaled, output, start, end);
			Allocator.FreeArray(scaled);
		}

		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			// Indexed from 0 over the context's count, so the source is given a ModuleInput that
			// begins at 0, not at the caller's Begin.
			var scaled = Allocator.MallocArray<Vector3>(context.Count);
			for (int i = 0; i < context.Count; i++) {
				scaled[i] = Scale(input.Data[input.Begin + i]);
			}
			SourceModule.GetValue (new ModuleInput(scaled, 0), output, ref context);
			Allocator.FreeArray(scaled);
		}

		public override double GetValue(double x, double y, double z)
		{
			return SourceModule.GetValue(x * ScaleX, y * ScaleY, z * ScaleZ);
		}
	}
}
