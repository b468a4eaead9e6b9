using System;
namespace LibNoise.Modifiers
{
	/// <summary>
	/// Adds Source2 onto Source1, weighted by Source2Occupation. With occupation &lt;= t1 only
	/// Source1 is used, with occupation &gt;= t4 the result is Source1 + Source2, and values in
	/// between go through a transition. Thresholds must satisfy 0 &lt;= t1 &lt;= t2 &lt;= t3 &lt;=
	/// t4 &lt;= 1.
	/// </summary>
	public class AddBlended : IModule
	{
		private IModule Source1;
		private IModule Source2;
		private IModule Source2Occupation;
		private IModule Transition;
		
		private float Treshold1;
		private float Treshold2;
		private float Treshold3;
		private float Treshold4;
		
		private float Treshold12;
		private float Treshold14;
		private float Treshold34;
		
		private byte Mode;
		
		private float Mode2K;
		private float Mode21minusK;
		
		public double BaseModuleWeight { get; set; }
		public double AddedModuleWeight { get; set; }
		
		public AddBlended (IModule source1, IModule source2, IModule source2Occupation, IModule transition, float treshold1, float treshold2, float treshold3, float treshold4, float k)
		{
			if(source1 == null || source2 == null || source2Occupation == null || transition == null)
				throw new ArgumentNullException("A source modules must be provided.");
			Source1 = source1;
			Source2 = source2;
			Source2Occupation = source2Occupation;
			Transition = transition;
			Treshold1 = treshold1;
			Treshold2 = treshold2;
			Treshold3 = treshold3;
			Treshold4 = treshold4;
			if(treshold1 > treshold2 || treshold2 > treshold3 || treshold3 > treshold4)
				throw new Exception("Tresholds must be in ascending order");
			// Only the ends are checked, because the ordering check already bounds t2 and t3.
			if(treshold1 < 0.0f || treshold4 > 1.0f)
				throw new Exception("Occupation should return only values between 0.0f and 1.0f");
			if(k < 0.0f || k > 1.0f)
				throw new Exception("k should return only values between 0.0f and 1.0f");
			
			// These differences are used as divisors. Equal thresholds never divide by zero,
			// because the band that would use them is then empty. For example, with t1 == t2,
			// occupation <= t2 is already handled as the Source1 case.
			Treshold12 = (treshold2-treshold1);
			Treshold14 = (treshold4-treshold1);
			Treshold34 = (treshold4-treshold3);

			Mode = 1;
			
			// k weights the Transition output against the linear ramp: factor = k * transition +
			// (1 - k) * ramp. For example, k 0.25, transition 0.8 and ramp 0.4 give 0.2 + 0.3 =
			// 0.5, which multiplies Source2.
			Mode2K = k;
			Mode21minusK = (1.0f - Mode2K);
			
		}
		
		public override void GetValue (UnityEngine.Vector3[] input, float[] output, int start, int end)
		{
			// All four buffers are full length so indices start..end match output.
			float[] occupation = Allocator.MallocArray<float>(output.Length);
			float[] s1buffer = Allocator.MallocArray<float>(output.Length);
			float[] s2buffer = Allocator.MallocArray<float>(output.Length);
			float[] transitionbuffer = Allocator.MallocArray<float>(output.Length);
			// Occupation is computed first to allow partial or total skipping of other modules computations
			Source2Occupation.GetValue(input, occupation, start, end);
			// S1Buffer is always needed
			Source1.GetValue(input, s1buffer, start, end);
			// Note: it is important (performance-wise) to have done occupation and S1 before S2 and Transition
			// transitionBuffer is generated only where we are in transition phase (oc > t1 && oc < t4)
			// s2Buffer is generated only where we are in s2 or transition phase (oc > t1)
			// (computation is done for each continuous range, scanning the array only once)
			int s2Start = -1, transitionStart = -1;
			// Collects contiguous runs. Source2 is needed where occupation > t1, and Transition
			// only where t1 < occupation < t4. Each run is evaluated in one call when it ends.
			for(int i = start; i < end; ++i) 
			{
				// first test s1 case, then continue with case transition and s2
				if(occupation[i] > Treshold1) 
				{
					if(s2Start < 0) s2Start = i;
				} 
				else if(s2Start >= 0) 
				{
					Source2.GetValue(input, s2buffer, s2Start, i);
					s2Start = -1;
				}
				
				if(occupation[i] > Treshold1 && occupation[i] < Treshold4) 
				{
					if(transitionStart < 0) transitionStart = i;
				} 
				else if(transitionStart >= 0) 
				{
					Transition.GetValue(input, transitionbuffer, transitionStart, i);
					transitionStart = -1;
				}
			}
			// finish remaining blocks
			if(s2Start >= 0) Source2.GetValue(input, s2buffer, s2Start, end);
			if(transitionStart >= 0) Transition.GetValue(input, transitionbuffer, transitionStart, end);
			
			// Actual mix
			for(int i = start; i < end; ++i) 
			{
				if(occupation[i] <= Treshold1) 
				{
					// Case s1
					output[i] = s1buffer[i]; 
				} 
				else if(occupation[i] >= Treshold4) 
				{
					// Case s2
					output[i] = s1buffer[i] + s2buffer[i];
				} 
				else 
				{
					// Case transition
					// first compute transformed occupation
					float occup = (occupation[i]-Treshold1)/Treshold14;
					// compute transformed result
					float val = s1buffer[i] + (transitionbuffer[i] * Mode2K + Mode21minusK * occup) * s2buffer[i];
					
					if(occupation[i] <= Treshold2) 
					{
						// trans mode 0
						float occup2 = (occupation[i]-Treshold1)/Treshold12;
						// Between t1 and t2 this fades from pure Source1 into val. At t2 the
						// weight reaches 1, matching the next band.
						output[i] = (1.0f-occup2) * s1buffer[i] + occup2 * val;
					} 
					else if(occupation[i] <= Treshold3)
					{
						// trans mode 1
						output[i] = val;
					} 
					else 
					{
						// trans mode 2 (occu > Treshold3)
						float occup3 = (occupation[i]-Treshold3)/Treshold34;
						// Between t3 and t4 this fades from val towards Source1 + Source2, the
						// value used at and above t4.
						output[i] = (1.0f-occup3) * val + occup3 * (s1buffer[i] + s2buffer[i]);
					}
				}
			}

			Allocator.FreeArray(occupation);
			Allocator.FreeArray(s1buffer);
			Allocator.FreeArray(s2buffer);
			Allocator.FreeArray(transitionbuffer);
		}
		
		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			// as usual, start by the left side of the tree
			Source1.GetValue (input, output, ref context);
			
			var occupationBufferRange = context.AllocateTempOutput();
			Source2Occupation.GetValue (input, occupationBufferRange, ref context);
			
			var count = context.Count;
			var end = occupationBufferRange.Begin + count;
			
			// Each pass skips occupation <= t1 (output keeps Source1), then handles either a run
			// with occupation >= t4 or a run of strictly transitional values. Every pass with
			// begin < count advances begin.
			for(int begin = 0; begin < count;) {
				// first we skip all that can skip
				for(;begin < count; begin++) {
					if(occupationBufferRange.Data[occupationBufferRange.Begin + begin] > Treshold1)
						break;
				}
				var nicebegin = begin + occupationBufferRange.Begin;
				for(;nicebegin < end; nicebegin++) 
				{
					if(occupationBufferRange.Data[nicebegin]  < Treshold4)
						break;
				}
				// Length of the run with occupation >= t4 starting at begin, converted from pool
				// offsets back to a local index.
				var optss2len = nicebegin - begin - occupationBufferRange.Begin;
				// we found a whole range that needs no browsing
				if(optss2len > 0) {
					
					var optss2input = input.Slice(begin);
					
					// The child starts allocating after the occupation buffer, so Source2's temps
					// cannot overwrite it. Its Count limits evaluation to the run.
					var optss2context = new ModuleComputeContext(context, optss2len);
					var scratchBuffer = optss2context.AllocateTempOutput();
					Source2.GetValue(optss2input, scratchBuffer, ref optss2context);
					// begin is advanced inside this loop, so it ends past the run.
					for(int i = 0; i < optss2len; i++)
						output.Data[output.Begin + begin++] += scratchBuffer.Data[scratchBuffer.Begin + i];
					optss2context.FreeTempOutput(scratchBuffer);
					
				} else {
					// else we browse trying to find a "uniform" range
					for(; nicebegin < end; nicebegin++) {
						var v = occupationBufferRange.Data[nicebegin];
						// Stops at the first value outside the open band (t1, t4). The
						// non-short-circuit | is harmless on bools.
						if(v >= Treshold4 | v <= Treshold1)
							break;
					}
					optss2len = nicebegin - begin - occupationBufferRange.Begin;
					
					if(optss2len > 0) {
						
						var optss2input = input.Slice(begin);
							
						var optss2context = new ModuleComputeContext(context, optss2len);
								
						// Allocated before scratchBuffer and freed after it, keeping the pool
						// order stack-like.
						var thirdbuffer = optss2context.AllocateTempOutput();
						Source2.GetValue(optss2input, thirdbuffer, ref optss2context);
						
						var scratchBuffer = optss2context.AllocateTempOutput();
						Transition.GetValue(optss2input, scratchBuffer, ref optss2context);
						for(int i = 0; i < optss2len; i++)
						{
							var occu = occupationBufferRange.Data[occupationBufferRange.Begin + begin + i];
							var occuTransformed = ((occu-Treshold1)/Treshold14);
							// Read before the same index is overwritten below.
							var s1Value = output.Data[output.Begin + begin + i];
							var s2Value = thirdbuffer.Data[thirdbuffer.Begin + i];
							var val = s1Value + (scratchBuffer.Data[scratchBuffer.Begin + i] * Mode2K + Mode21minusK * occuTransformed) * s2Value;
					
							var finalPosition = output.Begin + begin + i;
							if(occu <= Treshold2) 
							{
								// trans mode 0
								var occup2 = (occu-Treshold1)/Treshold12;
								output.Data[finalPosition] = (1.0f-occup2) * s1Value + occup2 * val;
							} 
							else if(occu <= Treshold3)
							{
								// trans mode 1
								output.Data[finalPosition] = val;
							} 
							else 
							{
								// trans mode 2 (occu > Treshold3)
								float occup3 = (occu-Treshold3)/Treshold34;
								output.Data[finalPosition] = (1.0f-occup3) * val + occup3 * (s1Value + s2Value);
							}
						}
						begin += optss2len;
						optss2context.FreeTempOutput(scratchBuffer);
						optss2context.FreeTempOutput(thirdbuffer);
					}
				}
			}
			context.FreeTempOutput(occupationBufferRange);
		}
		
		public override double GetValue(double x, double y, double z)
		{
			// Source2 and Transition are evaluated only when the occupation reaches their band.
			var occupation = Source2Occupation.GetValue(x, y, z);
			var va = Source1.GetValue(x, y, z);
			// Case s1
			if(occupation <= Treshold1)
				return va;
			var cvb = Source2.GetValue(x, y, z);
			// Case s2
			if(occupation >= Treshold4)
				return va + cvb;
			var transVal = Transition.GetValue(x, y, z);
			if(Mode == 0) 
			{
				if(occupation <= Treshold2)
					return va + transVal;
				if(occupation <= Treshold3)
					return va + occupation * cvb + transVal;
				return va + cvb + transVal;
			} 
			else 
			{
				// first compute transformed occupation
				double occup = (occupation-Treshold1)/Treshold14;
				// compute transformed result
				double val = va + (transVal * Mode2K + Mode21minusK * occup) * cvb;
				if(occupation <= Treshold2) 
				{
					// trans mode 0
					double occup2 = (occupation-Treshold1)/Treshold12;
					return (1.0-occup2) * va + occup2 * val;
				} 
				if(occupation <= Treshold3)
				{
					// trans mode 1
					return val;
				} 
				else 
				{
					// trans mode 2 (occu > Treshold3)
					double occup3 = (occupation-Treshold3)/Treshold34;
					return (1.0-occup3) * val + occup3 * (va + cvb);
				}
			}
		}
	}
}
