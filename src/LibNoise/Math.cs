namespace LibNoise
{
	/// <summary>
	/// Constants and helpers shared by the noise modules and models, which derive from it. Inside
	/// namespace LibNoise the name Math means this class, so it also carries the few System.Math
	/// functions the modules call through it.
	/// </summary>
	public class Math
	{
		public static readonly double PI = System.Math.PI;
		public static readonly double Sqrt3 = System.Math.Sqrt(3.0);
		public static readonly double DEG_TO_RAD = PI / 180.0;

		public static double Sqrt(double value)
		{
			return System.Math.Sqrt(value);
		}

		public static double Abs(double value)
		{
			return System.Math.Abs(value);
		}

		public static double Min(double a, double b)
		{
			return System.Math.Min(a, b);
		}

		public static double Max(double a, double b)
		{
			return System.Math.Max(a, b);
		}

		public static double GetSmaller(double a, double b)
		{
			return a < b ? a : b;
		}

		/// <summary>
		/// Cubic s-curve 3t^2 - 2t^3: eases a lattice fraction so the noise has no creases.
		/// </summary>
		public static double SCurve3(double a)
		{
			return a * a * (3.0 - 2.0 * a);
		}

		/// <summary>
		/// Quintic s-curve 6t^5 - 15t^4 + 10t^3, smooth in its second derivative too.
		/// </summary>
		public static double SCurve5(double a)
		{
			return a * a * a * (a * (a * 6.0 - 15.0) + 10.0);
		}

		public static double LinearInterpolate(double n0, double n1, double a)
		{
			return (1.0 - a) * n0 + a * n1;
		}

		/// <summary>
		/// The point of the unit sphere at the latitude and longitude, in degrees.
		/// </summary>
		public static void LatLonToXYZ(double lat, double lon, ref double x, ref double y, ref double z)
		{
			double r = System.Math.Cos(DEG_TO_RAD * lat);
			x = r * System.Math.Cos(DEG_TO_RAD * lon);
			y = System.Math.Sin(DEG_TO_RAD * lat);
			z = r * System.Math.Sin(DEG_TO_RAD * lon);
		}
	}
}
