namespace LibNoise.Modifiers
{
	using System;
	using System.Linq;

	///<summary>
	/// This noise module modifies the output value from a source module by
	/// adding a specified bias to that output value :
	/// Output' = Output + Bias
	///
	/// This noise module does not require any coherent noise generators.
	///	</summary>
	public class BiasOutput : IModule
	{
		public BiasOutput(IModule sourceModule, float bias)
		{
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}

			SourceModule = sourceModule;
			Bias = bias;
		}
		
		public IModule SourceModule { get; set; }
		public float Bias { get; set; }

		public override void GetValue (UnityEngine.Vector3[] input, float[] output, int start, int end)
		{
			SourceModule.GetValue (input, output, start, end);
			
			for (int i = start; i < end; ++i) {
				output[i] += Bias;
			}
		}
		
		/// <summary>
		/// Works in place: the source fills output and the bias is added over context.Count values.
		/// </summary>
		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule.GetValue (input, output, ref context);
			// Copied once to a local so the loop does not call the property getter per element.
			var bias = Bias;
			var olength = context.Count;
			for(int begin = output.Begin, end = begin + olength; begin < end; begin++) 
				output.Data[begin] += bias;
		}
		
		public override double GetValue(double x, double y, double z)
		{
			if (SourceModule == null)
			{
				throw new NullReferenceException("A source module must be provided.");
			}

			return SourceModule.GetValue(x, y, z) + Bias;
		}
	}
	
	
	///<summary>
	/// This noise module takes a source module as an input and applies a scaling
	/// factor and a bias to its output value before passing it on:
	/// </summary>
	public class BiasScaleOutput : IModule
	{
		/// <summary>
		/// There is no null check here. Bias 0 and scale 1 make the module pass values through
		/// unchanged until they are set.
		/// </summary>
		public BiasScaleOutput (IModule sourceModule)
		{
			SourceModule = sourceModule;
			Bias = 0.0f;
			Scale = 1.0f;
		}
		public float Scale { get; set; }
		public float Bias { get; set; }
		public IModule SourceModule { get; set; }
		
		public override void GetValue (UnityEngine.Vector3[] input,  float[] output, int start, int end)
		{
			float[] scratchBuffer = Allocator.MallocArray<float>(output.Length);
			SourceModule.GetValue (input, scratchBuffer, start, end);
			
			for (int i = start; i < end; ++i) {
				// The bias is applied before scaling. For example, value 0.5, bias 1 and scale 2
				// gives 3, not 2.
				output[i] = (scratchBuffer[i] + this.Bias) * this.Scale;
			}
			
			Allocator.FreeArray(scratchBuffer);
		}
		
		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			SourceModule.GetValue (input, output, ref context);
			var bias = Bias;
			var scale = Scale;
			var olength = context.Count;
			for(int begin = output.Begin, m = begin + olength; begin < m; begin++) 
				output.Data[begin] = (output.Data[begin] + bias) * scale;
			
		}
		
		/// <summary>
		/// A null source throws here, since nothing checks it.
		/// </summary>
		public override double GetValue(double x, double y, double z)
		{
			return (SourceModule.GetValue(x, y, z) + Bias) * Scale;
		}
	}
}
