using System;
using UnityEngine;

namespace LibNoise
{
	/// <summary>
	/// Noise module that creates a gradient that spans the whole planet.
	/// 
	/// The value of the gradient is 1 inside the inner border and decreases to 0 at the outer border.
	/// </summary>
	/// <remarks>
	/// This module is useful for generating islands.
	/// </remarks>
	public class IslandNoise : IModule
	{
		string name;

		/// <summary>
		/// Initializes a new instance of the <see cref="LibNoise.IslandNoise"/> class with default properties.
		/// </summary>
		public IslandNoise()
		{
			InnerBorder = 0;
			OuterBorder = 4;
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
		/// Sets the inner border/radius of the island.
		/// </summary>
		public double InnerBorder { get; set; }

		/// <summary>
		/// Sets the outer border/radius of the island.
		/// Make sure this is bigger than the height of all planet terrain combined.
		/// </summary>
		public double OuterBorder { get; set; }

		/// <summary>
		/// Only the scalar overload is implemented; both batch overloads throw.
		/// </summary>
		public override void GetValue(Vector3[] input, float[] output, int start, int end)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Return the output value from the function if the IslandModule is given input.
		/// </summary>
		public override double GetValue( double x, double y, double z )
		{
			// Distance from the planet centre, so the falloff is the same in every direction.
			double value = Math.Sqrt( x * x + y * y + z * z );

			if( value < InnerBorder )
				return 1;
			else if( value > OuterBorder )
				return 0.000001; //To prevent water level shooting up and causing waterland
			else
				return 1 - ( ( value - InnerBorder ) / ( OuterBorder - InnerBorder ) );
		}

		public override void GetValue( ModuleInput input, ModuleOutput output, ref ModuleComputeContext context )
		{
			throw new NotImplementedException();
		}
	}
}
