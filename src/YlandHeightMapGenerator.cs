using System;
using LibNoise;
using LibNoise.Modifiers;
using TerrainEngine;
using UnityEngine;
using ylands;

/// <summary>
/// Height generator that maps a shape-noise value per column into land, sea or a blended shore
/// band, then clamps extreme peaks and depths with a small noise wobble.
/// </summary>
public sealed class YlandHeightMapGenerator : HeightMapGenerator
{
	public YlandHeightMapGenerator(YlandSettings settings, NoiseBuildContext noiseBuilder)
	{
		this._noiseInputScale = 0.75f;
		this._shapeMapNoise = noiseBuilder.GetCachedOrCreate(TerrainNoiseFactory.LoadByPath(settings.mShapeMapResourcePath));
		this._landHeightMapNoises = new IModule[settings.mYlandCenters.Length];
		this._seaHeightMapNoises = new IModule[settings.mYlandCenters.Length];
		for (int i = 0; i < settings.mYlandCenters.Length; i++)
		{
			// The cache is purged before each load so each center gets its own module graph
			// instead of reusing nodes built for the previous center's prefab.
			noiseBuilder.PurgeCache();
			this._landHeightMapNoises[i] = noiseBuilder.GetCachedOrCreate(TerrainNoiseFactory.LoadByPath(settings.mYlandCenters[i].LandHeightMapPrefabPath));
			noiseBuilder.PurgeCache();
			this._seaHeightMapNoises[i] = noiseBuilder.GetCachedOrCreate(TerrainNoiseFactory.LoadByPath(settings.mYlandCenters[i].SeaHeightMapPrefabPath));
		}
		// With a single biome only center 0 is used, so mYlandCenters must hold at least one entry
		// in either branch.
		if (settings.mMultipleBiomes)
		{
			this._landHeightMapNoise = new BiomeDecider(settings.mYlandCenters, this._landHeightMapNoises);
			this._seaHeightMapNoise = new BiomeDecider(settings.mYlandCenters, this._seaHeightMapNoises);
		}
		else
		{
			this._landHeightMapNoise = this._landHeightMapNoises[0];
			this._seaHeightMapNoise = this._seaHeightMapNoises[0];
		}
		// Exact float comparison: only a height of exactly 1 flattens all land to height 1.
		this._heightFlat = (settings.mHeight == 1f);
		// Generator version 2 and later set the peak and depth limits so high that the clamp
		// branches in GetRealHeight effectively never trigger.
		bool flag = settings.mGeneratorVersion >= 2;
		if (flag)
		{
			this._heighestPeak = 3.141592E+06f;
			this._deepestDepth = 3.141592E+06f;
		}
		else
		{
			// The bias moves the range down: a bias of 10 gives peaks clamped at 92 and depths at
			// 28.
			this._heighestPeak = 102f - (float)settings.mHeightmapRangeBias;
			this._deepestDepth = 18f + (float)settings.mHeightmapRangeBias;
		}
	}

	public override IModule ShapeNoise
	{
		get
		{
			return this._shapeMapNoise;
		}
	}

	public override IModule HeightNoise
	{
		get
		{
			return this._landHeightMapNoise;
		}
	}

	/// <summary>
	/// Single-point convenience overload; both scratch buffers come from Allocator and are returned
	/// before exit, so the float buffer also serves as the compute context's scratch space.
	/// </summary>
	public override float GetRealHeight(float x, float z)
	{
		Vector3[] array = Allocator.MallocArray<Vector3>(1);
		float[] array2 = Allocator.MallocArray<float>(64);
		array[0].x = x;
		array[0].y = 0f;
		array[0].z = z;
		ModuleInput input = new ModuleInput(array, 0);
		ModuleOutput output = new ModuleOutput(array2, 0);
		ModuleComputeContext context = new ModuleComputeContext(array2, 1, 1);
		this.GetRealHeight(input, output, ref context);
		float result = array2[0];
		Allocator.FreeArray<Vector3>(array);
		Allocator.FreeArray<float>(array2);
		return result;
	}

	/// <summary>
	/// Mutates input in place: x and z are scaled and y is overwritten with the shape value, so
	/// callers must not reuse the input positions afterwards.
	/// </summary>
	public override void GetRealHeight(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
	{
		for (int i = input.Begin; i < input.Begin + context.Count; i++)
		{
			input.Data[i].x = input.Data[i].x * this._noiseInputScale;
			input.Data[i].z = input.Data[i].z * this._noiseInputScale;
		}
		// After this call output holds the shape value, which drives everything below: >= 0 is
		// land, < -0.8 is deep sea, and [-0.8, 0) is the shore band where both land and sea noise
		// are needed.
		this._shapeMapNoise.GetValue(input, output, ref context);
		ModuleOutput moduleOutput = context.AllocateTempOutput();
		int end = output.Begin + context.Count;
		int j = 0;
		// Walks runs of consecutive samples so land noise is evaluated only for contiguous
		// stretches with shape >= -0.8, one child context per run.
		while (j < context.Count)
		{
			int begin = output.Begin + j;
			while (begin < end && output.Data[begin] >= -0.8f)
			{
				begin++;
			}
			int num = begin - j - output.Begin;
			if (num > 0)
			{
				for (int k = 0; k < num; k++)
				{
					// The land and sea modules read the shape value from y, so y must be set
					// before each run is evaluated.
					input.Data[input.Begin + j + k].y = output.Data[output.Begin + j + k];
				}
				ModuleComputeContext context2 = context.MakeChild(num);
				this._landHeightMapNoise.GetValue(input.Slice(j), moduleOutput.Slice(j), ref context2);
				j += num;
			}
			while (begin < end && output.Data[begin] < -0.8f)
			{
				begin++;
			}
			j = begin - output.Begin;
		}
		ModuleOutput moduleOutput2 = context.AllocateTempOutput();
		int l = 0;
		// Same run scan for sea noise, covering every sample with shape < 0; the shore band is
		// therefore computed by both passes.
		while (l < context.Count)
		{
			int begin2 = output.Begin + l;
			while (begin2 < end && output.Data[begin2] < 0f)
			{
				begin2++;
			}
			int num2 = begin2 - l - output.Begin;
			if (num2 > 0)
			{
				for (int m = 0; m < num2; m++)
				{
					input.Data[input.Begin + l + m].y = output.Data[output.Begin + l + m];
				}
				ModuleComputeContext context3 = context.MakeChild(num2);
				this._seaHeightMapNoise.GetValue(input.Slice(l), moduleOutput2.Slice(l), ref context3);
				l += num2;
			}
			while (begin2 < end && output.Data[begin2] >= 0f)
			{
				begin2++;
			}
			l = begin2 - output.Begin;
		}
		int num3 = 0;
		// Final pass over the three classes in order land, deep sea, shore; each inner scan
		// advances begin3 past one run, and the outer loop repeats until all samples are
		// classified.
		while (num3 < context.Count)
		{
			int begin3 = output.Begin + num3;
			while (begin3 < end && output.Data[begin3] >= 0f)
			{
				begin3++;
			}
			int num4 = begin3 - num3 - output.Begin;
			if (num4 > 0)
			{
				if (this._heightFlat)
				{
					int n = num3;
					int num5 = n + num4;
					while (n < num5)
					{
						output.Data[output.Begin + n] = 1f;
						n++;
					}
				}
				else
				{
					float num6 = this._heighestPeak;
					int num7 = num3;
					int num8 = num7 + num4;
					while (num7 < num8)
					{
						float num9 = moduleOutput.Data[moduleOutput.Begin + num7];
						if (num9 > num6)
						{
							// Above the peak limit the height becomes limit plus a noise term
							// sampled at 0.02 of scaled x/z, with the raw height as the y
							// coordinate.
							float num10 = PerlinSimplexNoise.noise(input.Data[input.Begin + num7].x * 0.02f, num9, input.Data[input.Begin + num7].z * 0.02f);
							output.Data[output.Begin + num7] = num6 + num10;
						}
						else
						{
							output.Data[output.Begin + num7] = num9;
						}
						num7++;
					}
				}
				num3 += num4;
			}
			while (begin3 < end && output.Data[begin3] < -0.8f)
			{
				begin3++;
			}
			num4 = begin3 - num3 - output.Begin;
			if (num4 > 0)
			{
				float num11 = -this._deepestDepth;
				int num12 = num3;
				int num13 = num12 + num4;
				while (num12 < num13)
				{
					float num14 = moduleOutput2.Data[moduleOutput2.Begin + num12];
					if (num14 < num11)
					{
						float num15 = PerlinSimplexNoise.noise(input.Data[input.Begin + num12].x * 0.01f, num14, input.Data[input.Begin + num12].z * 0.01f);
						output.Data[output.Begin + num12] = num11 + num15;
					}
					else
					{
						output.Data[output.Begin + num12] = num14;
					}
					num12++;
				}
				num3 += num4;
			}
			while (begin3 < end && output.Data[begin3] >= -0.8f && output.Data[begin3] < 0f)
			{
				begin3++;
			}
			num4 = begin3 - num3 - output.Begin;
			if (num4 > 0)
			{
				int num16 = num3;
				int num17 = num16 + num4;
				while (num16 < num17)
				{
					// Blend weight rises linearly from 0 at shape -0.8 to 1 at shape 0; for
					// example shape -0.2 gives 0.75 land and 0.25 sea.
					float num18 = (output.Data[output.Begin + num16] - -0.8f) / 0.8f;
					output.Data[output.Begin + num16] = num18 * moduleOutput.Data[moduleOutput.Begin + num16] + (1f - num18) * moduleOutput2.Data[moduleOutput2.Begin + num16];
					num16++;
				}
				num3 += num4;
			}
		}
		// Temp outputs are freed in reverse order of allocation.
		context.FreeTempOutput(moduleOutput2);
		context.FreeTempOutput(moduleOutput);
	}

	public override void GetHeight(Vector3[] input, float[] output, int start, int end)
	{
		ModuleInput input2 = new ModuleInput(input, start);
		ModuleOutput output2 = new ModuleOutput(output, start);
		// The context here is created by this method, so it disposes it as the root; the overload
		// taking a context leaves disposal to the caller.
		ModuleComputeContext context = new ModuleComputeContext(end - start, 16);
		this.GetHeight(input2, output2, ref context);
		context.DisposeRootContext();
	}

	public override void GetHeight(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
	{
		this.GetRealHeight(input, output, ref context);
		// WorldOffset.y is applied after the real height, so GetRealHeight values are offset-free.
		bool flag = this.WorldOffset.y != 0;
		if (flag)
		{
			int i = output.Begin;
			int num = i + context.Count;
			while (i < num)
			{
				output.Data[i] += this.WorldOffset.y;
				i++;
			}
		}
	}

	public override float GetHeight(int WorldX, int WorldZ)
	{
		double num = (double)this.GetRealHeight((float)WorldX, (float)WorldZ);
		return (float)(num + (double)this.WorldOffset.y);
	}

	public override float GetHeight(float WorldX, float WorldZ)
	{
		double num = (double)this.GetRealHeight((float)WorldX, (float)WorldZ);
		return (float)(num + (double)this.WorldOffset.y);
	}

	private static void EnsureRangeMatch(float[] a, float[] b, int begin, int end)
	{
		for (int i = begin; i < end; i++)
		{
			bool flag = a[i] != b[i];
			if (flag)
			{
				throw new Exception("mismatch");
			}
		}
	}

	/// <summary>
	/// Array-based variant of the same land/sea/shore classification, with full-length temporary
	/// arrays instead of run slices; produces the same per-sample formula.
	/// </summary>
	private void GetRealHeightOld(Vector3[] input, float[] output, int start, int end)
	{
		float[] array = Allocator.MallocArray<float>(output.Length);
		float[] array2 = Allocator.MallocArray<float>(output.Length);
		for (int i = start; i < end; i++)
		{
			input[i].x = input[i].x * this._noiseInputScale;
			input[i].z = input[i].z * this._noiseInputScale;
		}
		this._shapeMapNoise.GetValue(input, output, start, end);
		int num = -1;
		for (int j = start; j < end; j++)
		{
			input[j].y = output[j];
			if (output[j] >= -0.8f)
			{
				if (num < 0)
				{
					num = j;
				}
			}
			else
			{
				if (num >= 0)
				{
					this._landHeightMapNoise.GetValue(input, array, num, j);
					num = -1;
				}
			}
		}
		if (num >= 0)
		{
			this._landHeightMapNoise.GetValue(input, array, num, end);
			num = -1;
		}
		for (int k = start; k < end; k++)
		{
			input[k].y = output[k];
			if (output[k] < 0f)
			{
				if (num < 0)
				{
					num = k;
				}
			}
			else
			{
				if (num >= 0)
				{
					this._seaHeightMapNoise.GetValue(input, array2, num, k);
					num = -1;
				}
			}
		}
		if (num >= 0)
		{
			this._seaHeightMapNoise.GetValue(input, array2, num, end);
			num = -1;
		}
		for (int l = start; l < end; l++)
		{
			bool flag = output[l] >= 0f;
			if (flag)
			{
				bool heightFlat = this._heightFlat;
				if (heightFlat)
				{
					output[l] = 1f;
				}
				else
				{
					bool flag2 = array[l] > this._heighestPeak;
					if (flag2)
					{
						float num2 = PerlinSimplexNoise.noise(input[l].x * 0.02f, array[l], input[l].z * 0.02f);
						output[l] = this._heighestPeak + num2;
					}
					else
					{
						output[l] = array[l];
					}
				}
			}
			else
			{
				bool flag3 = output[l] < -0.8f;
				if (flag3)
				{
					bool flag4 = array2[l] < -this._deepestDepth;
					if (flag4)
					{
						float num3 = PerlinSimplexNoise.noise(input[l].x * 0.01f, array2[l], input[l].z * 0.01f);
						output[l] = -this._deepestDepth + num3;
					}
					else
					{
						output[l] = array2[l];
					}
				}
				else
				{
					float num4 = (output[l] - -0.8f) / 0.8f;
					output[l] = num4 * array[l] + (1f - num4) * array2[l];
				}
			}
		}
		Allocator.FreeArray<float>(array);
		Allocator.FreeArray<float>(array2);
	}

	public const float SeaLevelLeftSize = 0.8f;
	private const float _heightMapHeight = 0f;
	public static readonly float _waterHeightMultiplier = 1.7f;
	private readonly IModule _landHeightMapNoise;
	private readonly IModule _shapeMapNoise;
	private readonly IModule _seaHeightMapNoise;
	private readonly BiomeGenerator _biomeGenerator;
	private readonly IModule[] _landHeightMapNoises;
	private readonly IModule[] _seaHeightMapNoises;
	private readonly bool _heightFlat;
	private readonly float _noiseInputScale = 0.75f;
	private readonly float _heighestPeak = 102f;
	private readonly float _deepestDepth = 18f;
}
