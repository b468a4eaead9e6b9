namespace LibNoise.Models
{
	using System;

	///<summary>
	/// This class describes a noise model that maps the output value from a noise
	/// module onto a sphere.
	/// This noise model is ideal for creating spherical objects like planets and
	/// moons.
	/// This noise model uses polar coordinates instead of Cartesian coordinates.
	/// These polar coordinates are represented by (latitude, longitude) pairs,
	/// and are mapped onto Cartesian coordinates.
	/// An application can pass the (lat, lon) pair to the GetValue() method to
	/// return the corresponding value from the noise module.
	/// </summary>
	public class Sphere: LibNoise.Math
	{	
		public Sphere(IModule sourceModule)
		{
			if (sourceModule == null)
			{
				throw new ArgumentNullException("A source module must be provided.");
			}

			SourceModule = sourceModule;
		}

		public IModule SourceModule { get; set; }

		///<summary>
		/// Returns the output value from the noise module given a (latitude, longitude)
		/// pair, converted to Cartesian coordinates on the sphere.
		/// </summary>
		public double GetValue(double latitude, double longitude)
		{
			// The setter can clear the source after construction, so a null check is repeated
			// here.
			if (SourceModule == null)
			{
				throw new NullReferenceException("A source module must be provided.");
			}

			// These are zeroed because C# requires ref arguments to be definitely assigned before
			// the call.
			double x = 0;
			double y = 0;
			double z = 0;

			LatLonToXYZ(latitude, longitude, ref x, ref y, ref z);

			return SourceModule.GetValue(x, y, z);
		}
	}
}
