/*
 * Supplies a height map generator for which every height query yields -1. The private constructor
 * leaves Instance as the only object, and both noise properties hand out one shared EmptyModule
 * that also writes -1 for every point. Scalar queries return -1 directly, and batch queries fill
 * their output range with -1 without reading the input.
 */
using LibNoise;
using UnityEngine;
using ylands;

namespace TerrainEngine
{
	public class EmptyHeightMapGenerator : HeightMapGenerator
	{
		public static readonly EmptyHeightMapGenerator Instance = new EmptyHeightMapGenerator();

		private EmptyHeightMapGenerator()
		{
		}

		/// <summary>
		/// Built on the first read of HeightMapModule and then reused, so HeightNoise and
		/// ShapeNoise return the same object.
		/// </summary>
		private static IModule _heightMapModule;

		public class EmptyModule : IModule
		{
			public EmptyModule()
			{ 
			}

			public override double GetValue(double x, double y, double z)
			{
				return -1d;
			}

			public override void GetValue(Vector3[] input, float[] output, int start, int end)
			{
				// end is exclusive, so start 2 and end 5 set indices 2, 3 and 4.
				for (int i = start; i < end; i++)
				{
					output[i] = -1f;
				}
			}


			public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
			{
				// Writes context.Count values starting at output.Begin; for example, Begin 8 and
				// Count 4 fill indices 8 to 11.
				int i = output.Begin;
				int next = i + context.Count;
				for (; i < next; ++i)
				{
					output.Data[i] = -1f;
				}
			}

		}

		public static IModule HeightMapModule
		{
			get
			{
				if (_heightMapModule == null)
				{
					_heightMapModule = new EmptyModule();
				}

				return _heightMapModule;
			}


		}

		public override IModule HeightNoise
		{
			get
			{
				return HeightMapModule;
			}
		}

		public override IModule ShapeNoise
		{
			get
			{
				return HeightMapModule;
			}
		}

		public override float GetRealHeight(float x, float z)
		{
			return -1f;
		}

		public override void GetHeight(Vector3[] input, float[] output, int start, int end)
		{
			for (int i = start; i < end; i++)
			{
				output[i] = -1f;
			}
		}

		public override void GetRealHeight(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			int i = output.Begin;
			int next = i + context.Count;
			for (; i < next; ++i)
			{
				output.Data[i] = -1f;
			}
		}

		public override void GetHeight(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
		{
			int i = output.Begin;
			int next = i + context.Count;
			for (; i < next; ++i)
			{
				output.Data[i] = -1f;
			}
		}

		public override float GetHeight(int WorldX, int WorldZ)
		{
            return -1f;
		}

		public override float GetHeight(float WorldX, float WorldZ)
		{
            return -1f;
		}

        
	}
}
