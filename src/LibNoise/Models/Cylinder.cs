namespace LibNoise.Models
{
	using System;
	
	///<summary>
	/// This class describes a noise model that maps the output value from a noise
	/// module onto a cylinder.
	/// This cylinder is infinitely high, but has a finite radius. The base of
	/// this cylinder rests on the xz-plane.
	/// This noise model uses polar coordinates instead of Cartesian coordinates.
	/// These polar coordinates are represented by (angle, height) pairs, and are
	/// mapped onto the Cartesian coordinates (cos(angle), height, sin(angle)).
	/// Because this noise model is infinitely high, the height coordinate can have
	/// any real number value.
	/// The angle coordinate is given in radians and ranges from 0 to 2 * PI.
	///	An application can pass the (angle, height) pair to the GetValue() method to
	///	return the corresponding value from the noise module.
	/// </summary>
	public class Cylinder
	{
		public Cylinder(IModule sourceModule)
		{
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}

			SourceModule = sourceModule;
		}

		public IModule SourceModule { get; set; }

		/// <summary>
		/// The angle is in radians and the point lies on a cylinder of radius 1. For example, angle
		/// 0 and height 2 samples (1, 2, 0).
		/// </summary>
		public double GetValue(double angle, double height)
		{
			// The setter accepts null after construction, so the source is checked again on every
			// call.
			if (SourceModule == null)
			{
				throw new NullReferenceException("A source module must be provided.");
			}

			double x = Math.Cos(angle);
			double y = height;
			double z = Math.Sin(angle);

			return SourceModule.GetValue(x, y, z);
		}
	}
}
