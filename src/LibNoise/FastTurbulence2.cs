using System;
using UnityEngine;

namespace LibNoise
{
	/// <summary>
	/// Noise module that applies randomly-generated displacements to the input value before returning the output value from a source module.
	/// </summary>
	/// <remarks>
	/// The GetValue() method retrieves the output value from the source module at the input coordinate that has been perturbed by three FastNoise functions.
	/// 
	/// Turbulence is the pseudorandom displacement of an input value that gives the appearance of chaotic behavior.
	/// 
	/// This noise module does not apply a turbulence function to the input value. Rather, this noise module applies three different FastNoise functions - one for the x, y and z coordinates - to the input value before retrieving the output value from the source module. By modifying the frequency of the functions, you control the frequency of the turbulence.
	/// </remarks>
	public class FastTurbulence2 : IModule, IInputScalable
	{
		string name;

		FastNoise XDistort;
		FastNoise YDistort;
		FastNoise ZDistort;

		double scaleX;
		double scaleY;
		double scaleZ;

		/// <summary>
		/// Initializes a new instance of the <see cref="LibNoise.FastTurbulence2"/> class with the given source module and default properties.
		/// </summary>
		/// <param name="sourceModule">Source module that generates the output values.</param>
		/// <exception cref='ArgumentNullException'>Source module is a null reference (Nothing in Visual Basic).</exception>
		/// <remarks>The source module must be provided to create a new noise module.</remarks>
		public FastTurbulence2( Perlin sourceModule )
		{
			if( sourceModule == null )
			{
				throw new ArgumentNullException();
			}

			SourceModule = sourceModule;

			// The distortion modules must exist before the Frequency, Roughness and Seed setters
			// below, which write through to them.
			XDistort = new FastNoise();
			YDistort = new FastNoise();
			ZDistort = new FastNoise();

			IgnoreY = false; // Default, behave as usual
			Frequency = 1.0;
			Power = 1.0;
			Roughness = 3;
			Seed = 0;
			scaleX = 1;
			scaleY = 1;
			scaleZ = 1;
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
		/// Gets or sets the Source Module
		/// </summary>
		/// <value>Source module that provides the output values.</value>
		public Perlin SourceModule { get; set; }

		/// <summary>
		/// Gets or sets the turbulence power.
		/// </summary>
		/// <value>The turbulence power.</value>
		public double Power { get; set; }

		/// <summary>
		/// To be used on devices where Y is ignored, you need to project your input values!
		/// </summary>
		public bool IgnoreY { get; set; }

		public void SetScales( double x, double y, double z )
		{
			scaleX = x;
			scaleY = y;
			scaleZ = z;
		}

		void IInputScalable.GetScales( out double scaleX, out double scaleY, out double scaleZ )
		{
			scaleX = this.scaleX;
			scaleY = this.scaleZ; // Using GetValueXZ does not affect the value of Y in Gizmos
			scaleZ = this.scaleZ;
		}

		/// <summary>
		/// Gets or sets the turbulence frequency.
		/// </summary>
		/// <value>The turbulence frequency.</value>
		/// <remarks>Use lower values for less-rapid changes in displacement.</remarks>
		public double Frequency
		{
			get
			{
				return XDistort.Frequency;
			}
			set
			{
				// Sets the same frequency on all three modules; the getter reads XDistort only.
				XDistort.Frequency = YDistort.Frequency = ZDistort.Frequency = value;
			}
		}

		// Used for many-at-once GetValues
		public override void GetValue( Vector3[] input, float[] output, int start, int end )
		{
			// IgnoreY is checked once per batch rather than per point, and results are narrowed to
			// float.
			if( IgnoreY )
			{
				for( int i = start; i < end; i++ )
				{
					Vector3 point = input[i];
					output[i] = (float)GetValue( point.x, point.z );
				}
			}
			else
			{
				for( int i = start; i < end; i++ )
				{
					Vector3 point = input[i];
					output[i] = (float)GetValue( point.x, point.y, point.z );
				}
			}
		}

		public override void GetValue( ModuleInput input, ModuleOutput output, ref ModuleComputeContext context )
		{
			if( IgnoreY )
			{
				for( int i = 0, count = context.Count; i < count; i++ )
				{
					Vector3 point = input.Data[input.Begin + i];
					output.Data[output.Begin + i] = (float)GetValue( point.x, point.z );
				}
			}
			else
			{
				for( int i = 0, count = context.Count; i < count; i++ )
				{
					Vector3 point = input.Data[input.Begin + i];
					output.Data[output.Begin + i] = (float)GetValue( point.x, point.y, point.z );
				}
			}
		}

		public double GetValue( double x, double z )
		{
			x *= scaleX;
			z *= scaleZ;

			// ZDistort here uses the same x and z offsets as in the three-dimensional overload.
			double x0 = x + 0.189422607421875f;
			double z0 = z + 0.4781646728515625f;
			double x1 = x + 0.82122802734375f;
			double z1 = z + 0.6842803955078125f;
			double x_ = x + XDistort.GetValue( x0, z0 ) * Power;
			double z_ = z + ZDistort.GetValue( x1, z1 ) * Power;
			return SourceModule.GetValue( x_, z_ );
		}

		/// <summary>
		/// Return the output value from the FastTurbulence function at (x, y, z).
		/// </summary>
		public override double GetValue( double x, double y, double z )
		{
			if( SourceModule == null )
			{
				throw new NullReferenceException();
			}

			// With IgnoreY, y is zeroed before scaling, but y_ still receives YDistort's
			// displacement, so the source is sampled off the y = 0 plane. The batch overloads
			// instead call the two-argument GetValue, which has no y at all.
			if( IgnoreY )
				y = 0;

			x *= scaleX;
			y *= scaleY;
			z *= scaleZ;

			// Each axis samples its own FastNoise at a different fixed offset, so the three
			// displacements are not read from the same point.
			double x0 = x + 0.189422607421875f;
			double y0 = y + 0.993713378906250f;
			double z0 = z + 0.478164672851562f;
			double x1 = x + 0.404647827148438f;
			double y1 = y + 0.276611328125000f;
			double z1 = z + 0.923049926757813f;
			double x2 = x + 0.821228027343750f;
			double y2 = y + 0.171096801757813f;
			double z2 = z + 0.684280395507813f;

			// Each coordinate moves by its distortion value times Power. With Power 0, the source
			// is sampled at the scaled input point.
			double x_ = x + ( XDistort.GetValue( x0, y0, z0 ) * Power );
			double y_ = y + ( YDistort.GetValue( x1, y1, z1 ) * Power );
			double z_ = z + ( ZDistort.GetValue( x2, y2, z2 ) * Power );

			return SourceModule.GetValue( x_, y_, z_ );
		}

		/// <summary>
		/// Gets or sets the number of octaves controls the amount of detail of the turbulence.
		/// </summary>
		/// <value>Octave count.</value>
		public int Roughness
		{
			get
			{
				return XDistort.OctaveCount;
			}
			set
			{
				// Same rule for octave count: it is set on all three modules and read from
				// XDistort.
				XDistort.OctaveCount = YDistort.OctaveCount = ZDistort.OctaveCount = value;
			}
		}

		/// <summary>
		/// Gets or sets the seed value used by the Perlin-noise functions.
		/// </summary>
		/// <value>Value of the random-number seed.</value>
		/// <remarks>Sometimes it is necessary to randomly change this value to "add more randomness" to the output value.</remarks>
		public int Seed
		{
			get
			{
				return XDistort.Seed;
			}
			set
			{
				// The three modules get consecutive seeds so their displacements differ. A seed of
				// int.MaxValue wraps to negative values in an unchecked context.
				XDistort.Seed = value;
				YDistort.Seed = value + 1;
				ZDistort.Seed = value + 2;
			}
		}
	}
}
