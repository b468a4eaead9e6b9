namespace LibNoise.Modifiers
{
	using UnityEngine;

	///<summary>
	/// This noise module scales the output value from a source module and then adds a bias:
	/// Output' = Output * Scale + Bias
	/// (BiasScaleOutput applies the two the other way round.)
	/// </summary>
	public class ScaleBiasOutput : IModule
	{
		/// <summary>
		/// Scale 1 and bias 0 pass values through unchanged until they are set.
		/// </summary>
		public ScaleBiasOutput(IModule sourceModule)
		{
			SourceModule = sourceModule;
			Scale = 1.0f;
			Bias = 0.0f;
		}

		public IModule SourceModule { get; set; }
		public float Scale { get; set; }
		public float Bias { get; set; }

		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			SourceModule.GetValue (input, output, start, end);

			for (int i = start; i < end; ++i) {
				output[i] = output[i] * Scale + Bias;
			}
		}

		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule.GetValue (input, output, ref context);
			var scale = Scale;
			var bias = Bias;
			for(int begin = output.Begin, end = begin + context.Count; begin < end; begin++)
				output.Data[begin] = output.Data[begin] * scale + bias;
		}

		public override double GetValue(double x, double y, double z)
		{
			return SourceModule.GetValue(x, y, z) * Scale + Bias;
		}
	}
}
