/*
 * Raises a base altitude by a scaled second module only above sea level, fading the addition in
 * linearly across the band from sea level minus transition to sea level plus transition. The array
 * and context paths write the base altitude into output, fill a scratch buffer with the second
 * module at every point, and combine each pair through Blend. The scalar path repeats Blend's
 * logic inline but skips the second module below the band. It returns 0.0 when either module is
 * null.
 */
using UnityEngine;
using LibNoise;

namespace LibNoise.Modifiers
{
	/// <summary>
	/// This noise module outputs the addition of the output values from two source noise modules but scaled by another source noise module's output value.
	/// </summary>
	public class AddIfAboveSeaLevel : IModule
	{
		public IModule BaseAltitude { get; set; }
		public IModule ToAdd { get; set; }

		double m_SeaLevel;
		double m_Transition;
		double m_PuckerScale;

		public AddIfAboveSeaLevel(IModule altitude, IModule toAdd, float seaLevel, float transition, double puckerScale)
		{
			if (altitude == null || toAdd == null)
			{
				Debug.LogError("Source modules must be provided.");
				return;
			}
			
			BaseAltitude = altitude;
			ToAdd = toAdd;
			m_SeaLevel = seaLevel;
			m_Transition = transition;
			m_PuckerScale = puckerScale;
		}
		
		public override void GetValue (Vector3[] input, float[] output, int start, int end)
		{
			float[] scratchBuffer = Allocator.MallocArray<float>(output.Length);
			BaseAltitude.GetValue(input, output, start, end);
			ToAdd.GetValue(input, scratchBuffer, start, end);
			for (int i = start; i < end; ++i) {
				output[i] = (float)Blend(output[i], scratchBuffer[i]);
			}
			Allocator.FreeArray(scratchBuffer);
		}
		
		public override void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			BaseAltitude.GetValue (input, output, ref context);
			
			var scratchBuffer = context.AllocateTempOutput();
			ToAdd.GetValue (input, scratchBuffer, ref context);
			
			for(int i = 0, c = context.Count; i < c; i++) {
				output.Data[output.Begin + i] = (float)Blend(output.Data[output.Begin + i], scratchBuffer.Data[scratchBuffer.Begin + i]);
			}
			context.FreeTempOutput(scratchBuffer);
		}
		
		double Blend(double ba, double toAddValue)
		{
			if (ba > (m_SeaLevel - m_Transition))
			{
				var toAdd = ba + (toAddValue * this.m_PuckerScale);
				if (ba > m_SeaLevel + m_Transition)
				{
					return toAdd;
				}
				// The factor runs from 0 to 1 across the band. Sea level 0.5, transition 0.1 and
				// base 0.5 give (0.5-0.5+0.1)/0.2 = 0.5, an even mix. With transition 0 this
				// division is never reached, because both tests then compare against sea level
				// itself.
				double factor = (ba - m_SeaLevel + m_Transition) / (m_Transition * 2);
				return factor * toAdd + (1.0 - factor) * ba;
			}
			return ba;
		}
		
		public override double GetValue(double x, double y, double z)
		{
			if (BaseAltitude == null || ToAdd == null)
			{
				return 0.0;
			}
			
			double ba = BaseAltitude.GetValue (x, y, z);
			
			if (ba > (m_SeaLevel - m_Transition))
			{
				var toAdd = ba + (ToAdd.GetValue (x, y, z) * this.m_PuckerScale);
				if (ba > m_SeaLevel + m_Transition)
				{
					return toAdd;
				}
				else
				{
					double factor = (ba - m_SeaLevel + m_Transition) / (m_Transition * 2);
					return factor * toAdd + (1.0 - factor) * ba;
				}
			}
			else
			{
				return ba;
			}
		}
	}
}
