using System;
using UnityEngine;
using Noise = LibNoise.IModule;

namespace LibNoise
{
	/// <summary>
	/// Noise module that returns the longitude.
	/// </summary>
	public class LongitudeNoise : IModule
	{
		string name;

		/// <summary>
		/// Gets or sets the name of this module.
		/// Has no use other than in the editor.
		/// </summary>
		public override string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Returns the x coordinate unchanged; no angle is computed.
		/// </summary>
		public override double GetValue( double x, double y, double z )
		{
			return x;
		}

		/// <summary>
		/// Both batch overloads throw; only the scalar overload returns a value.
		/// </summary>
		public override void GetValue(Vector3[] input, float[] output, int start, int end)
		{
			throw new NotImplementedException();
		}

		public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			throw new NotImplementedException();
		}
	}
}
