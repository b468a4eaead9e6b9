using System;
using UnityEngine;
using Noise = LibNoise.IModule;

namespace LibNoise
{
	/// <summary>
	/// Noise module that generates a cylindrical shine effect.
	/// 
	/// This noise module generates "cylinders" that are parallel with the Y axis.
	/// 
	/// The values of these cylinders form concentric rings around the origin point.
	/// 
	/// The value of the cylinder is in the range -1 to 1.
	/// 
	/// This module specifies the frequency of the individual cylinders as a floating-point value. Increasing this value increments the frequency, which creates more rings inside the sphere surface.
	/// </summary>
	/// <remarks>This noise module outputs identical values along the same distance from the Y axis, regardless of the latitude or longitude, so this module alone is not very useful for creating terrain. However, it can be useful when combined with other noise modules, for example to create terrain depicting a group of warm clumps of temperature values throughout a cold world. </remarks>
	public class Cylinders : IModule
	{
		string name;

		/// <summary>
		/// Initializes a new instance of the <see cref="LibNoise.Cylinders"/> class with default properties.
		/// </summary>
		public Cylinders()
		{
			Frequency = 1.0;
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
		/// Sets the frequency of the cylinders. 
		/// Increasing this value increments the frequency, which creates more rings inside the surface of the sphere.
		/// </summary>
		public double Frequency { get; set; }

		public override double GetValue( double x, double y, double z )
		{
			// Y is not used, so values are constant along the Y axis.
			x *= Frequency;
			z *= Frequency;
			double distFromCenter = Math.Sqrt( x * x + z * z );
			// The distance is never negative. At exactly 0 it becomes -1, which gives a fraction
			// of 1 and an output of 1 at the centre.
			int distInteger = (int)( distFromCenter > 0 ? distFromCenter : distFromCenter - 1 );
			double distFraction = distFromCenter - distInteger;
			double inverseDist = 1 - distFraction;
			// Distance to the nearest whole ring, from 0 to 0.5, mapped to the range -1 to 1. A
			// distance of 3.0 gives 1, 3.25 gives 0 and 3.5 gives -1.
			double distance = Math.GetSmaller( distFraction, inverseDist );

			return 1 - ( distance * 4 );
		}

		/// <summary>
		/// Only the scalar overload is implemented.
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
