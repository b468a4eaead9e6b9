using System;
using UnityEngine;
using Noise = LibNoise.IModule;

namespace LibNoise
{
	/// <summary>
	/// Noise module that returns the latitude.
	/// </summary>
	public class LatitudeNoise : IModule
	{
		string name;

		/// <summary>
		/// Initializes a new instance of the <see cref="LibNoise.LatitudeNoise"/> class with default properties.
		/// </summary>
		public LatitudeNoise()
		{
			// The constructor always throws, so no instance can be created and none of the members
			// below can run.
			throw new Exception("not supported");
		}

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
		/// All three GetValue overloads throw NotImplementedException.
		/// </summary>
		public override double GetValue( double x, double y, double z )
		{
			throw new NotImplementedException();
		}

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
