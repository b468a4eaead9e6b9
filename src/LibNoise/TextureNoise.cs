using System;
using UnityEngine;

namespace LibNoise
{
	/// <summary>
	/// Noise module that maps a height map onto the terrain.
	/// 
	/// The height map wraps along both edges.
	/// </summary>
	public class TextureNoise : IModule, IInputScalable
	{
		float[,] m_heightMap;

		double _scaleOverVoxelSizeX;
		double _scaleOverVoxelSizeZ;

		int m_textureWidth;
		int m_textureHeight;

		double _scaleX;
		double _scaleZ;

		const double kVoxelSize = 0.75;

		int m_Seed;

		int m_offsetX;
		int m_offsetZ;

		/// <summary>
		/// Initializes a new instance of the <see cref="LibNoise.TextureNoise"/> class with the given height map data.
		/// </summary>
		/// <param name="heightMap">Height map data to map onto the terrain.</param>
		/// <exception cref='System.Exception'>The height map is null or a grid of zero cells.</exception>
		/// 
		/// <remarks>
		/// The input height map does not have to be seamless, but opposite edges that do not match will leave a seam.
		/// </remarks>
		public TextureNoise( float[,] heightMap )
		{
			if( heightMap == null || heightMap.GetLength( 0 ) == 0 )
			{
				m_heightMap = null;
				throw new Exception( "Empty heightmap" );
			}

			m_heightMap = heightMap;

			SetScales( 1, 1 );

			// Retrieve texture dimensions that we need to compute seamless wrapping
			m_textureWidth = heightMap.GetLength( 1 );
			m_textureHeight = heightMap.GetLength( 0 );
		}

		void IInputScalable.SetScales( double x, double y, double z )
		{
			SetScales( x, z );
		}

		void IInputScalable.GetScales( out double scaleX, out double scaleY, out double scaleZ )
		{
			scaleX = _scaleX;
			// SetScales ignores y, so Y is reported as 0.
			scaleY = 0; // Not supported
			scaleZ = _scaleZ;
		}

		public void SetScales( double x, double z )
		{
			_scaleX = x;
			_scaleZ = z;

			// Precomputed once here so the batch overloads do not divide per point.
			_scaleOverVoxelSizeX = _scaleX / kVoxelSize;
			_scaleOverVoxelSizeZ = _scaleZ / kVoxelSize;
		}

		public override void GetValue( Vector3[] input, float[] output, int start, int end )
		{
			int y; int x;
			for( int i = start; i < end; i++ )
			{
				// Casting truncates toward zero, so inputs just either side of zero both land on
				// index 0. Batch lookups divide the scale by kVoxelSize: with scale 1, z = 3 maps
				// to row 4.
				y = (int)( _scaleOverVoxelSizeZ * input[i].z ) + m_offsetZ;
				x = (int)( _scaleOverVoxelSizeX * input[i].x ) + m_offsetX;

				// The remainder keeps the sign of the dividend, so negative coordinates need
				// moving back into range: -3 % 10 is -3, and adding 10 gives 7.
				y %= m_textureHeight;
				x %= m_textureWidth;

				if( y < 0 ) y += m_textureHeight;
				if( x < 0 ) x += m_textureWidth;

				output[i] = m_heightMap[y, x];
			}
		}

		public override void GetValue( ModuleInput input, ModuleOutput output, ref ModuleComputeContext context )
		{
			for( int i = 0, count = context.Count; i < count; i++ )
			{
				int y = (int)( _scaleOverVoxelSizeZ * input.Data[input.Begin + i].z ) + m_offsetZ;
				int x = (int)( _scaleOverVoxelSizeX * input.Data[input.Begin + i].x ) + m_offsetX;

				y %= m_textureHeight;
				x %= m_textureWidth;

				if( y < 0 ) y += m_textureHeight;
				if( x < 0 ) x += m_textureWidth;

				output.Data[output.Begin + i] = m_heightMap[y, x];
			}
		}

		/// <summary>
		/// Return the output value from the function if the TextureGenerator is given input.
		/// </summary>
		public override double GetValue( double x, double y, double z )
		{
			int ty = (int)( _scaleZ * z ) + m_offsetZ;
			int tx = (int)( _scaleX * x ) + m_offsetX;

			ty %= m_textureHeight;
			tx %= m_textureWidth;

			if( ty < 0 ) ty += m_textureHeight;
			if( tx < 0 ) tx += m_textureWidth;

			return m_heightMap[ty, tx];
		}

		/// <summary>
		/// Gets or sets the seed value used by the source module to calculate the output value.
		/// </summary>
		public int Seed
		{
			get
			{
				return m_Seed;
			}
			set
			{
				m_Seed = value;
				// Splits the seed into two non-negative offsets. Seed 6 (binary 110) gives offsetX
				// 1 and offsetZ 4. Until Seed is set, both offsets stay 0.
				m_offsetX = ( m_Seed & 0x2AAAAAAA ) >> 1; // Odd bits, shifted right by one bit
				m_offsetZ = ( m_Seed & 0x55555555 ); // Even bits
			}
		}
	}
}
