/*
 * Holds the settings for a volcano-shaped noise module, builds a low-quality Perlin source wrapped
 * in a FastTurbulence2 for erosion, and supplies 2D vector helpers that measure a point's distance
 * from a line or segment.
 */
using System;
using UnityEngine;

namespace LibNoise
{
	/// <summary>
	/// Noise module that creates a procedural volcano shape.
	/// </summary>
	public class VolcanoNoise : IModule
	{
		string name;

		public double Frequency { get; set; }
		public double Lacunarity = 2;
		public double YFrequency = 1.0;
		public double CraterSize = 0.1;
		public double CraterHeight = 0.2;
		public double ErosionPower = 0.3;
		public double ErosionFrequency = 0.5;

		public double Persistence;

		public Perlin Perlin;
		public FastTurbulence2 Turbulence;

		public bool GenerateRivers = true;

		public VolcanoNoise()
		{
			Frequency = 0.1;

			Perlin = new Perlin();
			Perlin.NoiseQuality = NoiseQuality.Low;

			// Hummm... Perlins within perlins? Do you even need fractal noise if... yeah whatever, they're different patterns
			Turbulence = new FastTurbulence2( Perlin );
			// Field initializers run before this body, so the turbulence frequency is 0.5 here;
			// later changes to ErosionFrequency do not reach Turbulence.
			Turbulence.Frequency = ErosionFrequency;
		}

		public override void GetValue(Vector3[] input, float[] output, int start, int end)
		{
			throw new NotImplementedException();
		}

		public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			throw new NotImplementedException();
		}

		public override double GetValue( double x, double y, double z )
		{
			throw new NotImplementedException();
		}

		private int centername;
		private int lavariver;

		/// <summary>
		/// Dots vector A→B with vector B→C; a positive result means C lies past B, going on from A.
		/// </summary>
		private double DotProduct( double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy )
		{
			return ( pointBx - pointAx ) * ( pointCx - pointBx ) + ( pointBy - pointAy ) * ( pointCy - pointBy );
		}

		/// <summary>
		/// Twice the signed area of triangle ABC, positive when C is counter-clockwise of A→B.
		/// </summary>
		private double CrossProduct( double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy )
		{
			return ( pointBx - pointAx ) * ( pointCy - pointAy ) - ( pointBy - pointAy ) * ( pointCx - pointAx );
		}

		private double Distance( double pointAx, double pointAy, double pointBx, double pointBy )
		{
			double deltaX = pointAx - pointBx;
			double deltaY = pointAy - pointBy;
			return Math.Sqrt( deltaX * deltaX + deltaY * deltaY );
		}

		private double LineToPointDistance2D( double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy, bool isSegment )
		{
			// Signed area over base length gives the perpendicular distance from C to the infinite
			// line through A and B.
			double dist = CrossProduct( pointAx, pointAy, pointBx, pointBy, pointCx, pointCy ) / Distance( pointAx, pointAy, pointBx, pointBy );

			// A point beyond either end is measured to that end instead; e.g. A=(0,0), B=(2,0),
			// C=(3,1) gives dot1=2, so the result is |BC|≈1.414 rather than 1.
			if( isSegment )
			{
				double dot1 = DotProduct( pointAx, pointAy, pointBx, pointBy, pointCx, pointCy );
				if( dot1 > 0 )
					return Distance( pointBx, pointBy, pointCx, pointCy );

				double dot2 = DotProduct( pointBx, pointBy, pointAx, pointAy, pointCx, pointCy );
				if( dot2 > 0 )
					return Distance( pointAx, pointAy, pointCx, pointCy );
			}
			return Math.Abs( dist );
		}
	}
}
