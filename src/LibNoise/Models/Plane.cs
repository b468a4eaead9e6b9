namespace LibNoise.Models
{
	using System;
	
	///<summary>
	/// This class describes a noise model that maps the output value from a noise
	/// module onto a plane.
	/// The (x, z) pairs are mapped onto the Cartesian coordinates (x, 0, z).
	///
	/// An application can pass the (x, z) pair to the GetValue() method to
	/// return the corresponding value from the noise module.
	/// </summary>
	public class Plane
	{
		public Plane(IModule sourceModule)
		{
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}

			SourceModule = sourceModule;
		}

		public IModule SourceModule { get; set; }

		/// <summary>
		/// Returns the output value from the noise module at the point (x, 0, z)
		/// of the xz-plane.
		/// </summary>
		public double GetValue(double x, double z)
		{
			// The constructor rejects null, but the setter does not, so the source is checked
			// here.
			if (SourceModule == null)
			{
				throw new NullReferenceException("A source module must be provided.");
			}

			// y is fixed at 0. For example, (3, 5) samples the point (3, 0, 5).
			return SourceModule.GetValue(x, 0, z);
		}
	}
}
