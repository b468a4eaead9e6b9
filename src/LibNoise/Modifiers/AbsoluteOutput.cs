namespace LibNoise.Modifiers
{
	using System;
	using System.Linq;

	///<summary>
	/// This noise module modifies the output value from a source module by
	/// returning the absolute value of that output value: Output' = abs (Output)
	/// </summary>
	public class AbsoluteOutput : IModule
	{
		public AbsoluteOutput(IModule sourceModule)
		{
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}

			SourceModule = sourceModule;
		}

		public IModule SourceModule { get; set; }

		public override void GetValue (UnityEngine.Vector3[] input, float[] output, int start, int end)
		{
			// The source writes straight into output, and the absolute value is then taken in
			// place. Only [start, end) is touched.
			SourceModule.GetValue (input, output, start, end);
			
			for (int i = start; i < end; ++i) {
				output[i] = Math.Abs(output[i]);
			}
		}
		public override double GetValue (double x, double y, double z)
		{
			if (SourceModule == null)
			{
				throw new NullReferenceException("A source module must be provided.");
			}

			return Math.Abs(SourceModule.GetValue(x, y, z));
		}

		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule.GetValue (input, output, ref context);
			// Exactly context.Count values starting at output.Begin are processed, which is the
			// range the source filled.
			var olength = context.Count;
			for(int begin = output.Begin, end = begin + olength; begin < end; begin++) 
				output.Data[begin] = Math.Abs(output.Data[begin]);
		}
	}
}
