/*
 * Computes terrain heights for world XZ positions by combining a shape noise with per-center land
 * and sea height noises. The shape value at each point picks the regime. At or above 0 the point
 * takes the land height, below -SeaLevelLeftSize it takes the sea height, and in the band between
 * the two heights are blended linearly. Land and sea noises are evaluated only over contiguous
 * runs of points that need them, with the shape value passed in as the y coordinate. Heights
 * beyond a peak or depth limit are pinned to that limit plus a small Perlin wobble, and the
 * GetHeight overloads wrap GetRealHeight and add the vertical world offset.
 */
using System;
using LibNoise;
using LibNoise.Modifiers;
using TerrainEngine;
using UnityEngine;
using ylands;

public sealed class YlandHeightMapGenerator : HeightMapGenerator
{
	public YlandHeightMapGenerator(YlandSettings settings, NoiseBuildContext noiseBuilder)
	{
		// The scale is applied in place to x and z of every evaluated position before any noise
		// sees them.
		this._noiseInputScale = 0.75f;
		this._shapeMapNoise = noiseBuilder.GetCachedOrCreate(TerrainNoiseFactory.LoadByPath(settings.mShapeMapResourcePath));
		// Both arrays are sized by the center count and index-aligned with mYlandCenters; the
		// single-biome branch below reads index 0, so it needs at least one center.
		this._landHeightMapNoises = new IModule[settings.mYlandCenters.Length];
		this._seaHeightMapNoises = new IModule[settings.mYlandCenters.Length];
		for (int i = 0; i < settings.mYlandCenters.Length; i++)
		{
			// PurgeCache is called before each per-center land and sea load, while the shape noise
			// above is loaded without one.
			noiseBuilder.PurgeCache();
			this._landHeightMapNoises[i] = noiseBuilder.GetCachedOrCreate(TerrainNoiseFactory.LoadByPath(settings.mYlandCenters[i].LandHeightMapPrefabPath));
			noiseBuilder.PurgeCache();
			this._seaHeightMapNoises[i] = noiseBuilder.GetCachedOrCreate(TerrainNoiseFactory.LoadByPath(settings.mYlandCenters[i].SeaHeightMapPrefabPath));
		}
		// With multiple biomes a BiomeDecider built from the centers and their aligned noise
		// arrays stands in for a single module; otherwise the first center's land and sea noises
		// are used directly.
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
		// The comparison is exact: only an mHeight of exactly 1 flattens every land point to
		// height 1.
		this._heightFlat = (settings.mHeight == 1f);
		// Generator version 2 and above sets both limits to 3.141592E+06, so the clamps act only
		// on heights beyond that magnitude. Older versions shift the limits by
		// mHeightmapRangeBias: a bias of 10 gives a peak of 92 and a depth of 28, and a negative
		// bias raises the peak and lowers the depth.
		if (settings.mGeneratorVersion >= 2)
		{
			this._heighestPeak = 3.141592E+06f;
			this._deepestDepth = 3.141592E+06f;
		}
		else
		{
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

	/// <summary>
	/// Exposes only the land module (the BiomeDecider when there are multiple biomes), not the sea
	/// module.
	/// </summary>
	public override IModule HeightNoise
	{
		get
		{
			return this._landHeightMapNoise;
		}
	}

	/// <summary>
	/// Evaluates one point by building a one-element batch on pooled arrays and reading the result
	/// from the first slot of the value buffer, which is also handed to the context.
	/// </summary>
	public override float GetRealHeight(float x, float z)
	{
		Vector3[] positions = Allocator.MallocArray<Vector3>(1);
		float[] values = Allocator.MallocArray<float>(64);
		positions[0].x = x;
		positions[0].y = 0f;
		positions[0].z = z;
		ModuleInput input = new ModuleInput(positions, 0);
		ModuleOutput output = new ModuleOutput(values, 0);
		ModuleComputeContext context = new ModuleComputeContext(values, 1, 1);
		this.GetRealHeight(input, output, ref context);
		float result = values[0];
		// Both pooled arrays go back to the allocator after the result has been copied out.
		Allocator.FreeArray<Vector3>(positions);
		Allocator.FreeArray<float>(values);
		return result;
	}

	/// <summary>
	/// Results are written to output.Data from output.Begin for context.Count points. The caller's
	/// input positions change as a side effect: x and z are scaled, and y is overwritten by the
	/// shape value for points that reach a height noise.
	/// </summary>
	public override void GetRealHeight(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
	{
		// Scaling in place means every noise and the later Perlin wobble read the scaled
		// coordinates.
		for (int i = input.Begin; i < input.Begin + context.Count; i++)
		{
			input.Data[i].x = input.Data[i].x * this._noiseInputScale;
			input.Data[i].z = input.Data[i].z * this._noiseInputScale;
		}
		// The shape value written into output first serves as the classifier for every point and
		// is overwritten with the final height by the third pass.
		this._shapeMapNoise.GetValue(input, output, ref context);
		// Land heights share output's indexing; only points with shape at or above
		// -SeaLevelLeftSize get an entry, and only those entries are read later.
		ModuleOutput landHeights = context.AllocateTempOutput();
		int end = output.Begin + context.Count;
		int j = 0;
		// Walks the batch as alternating runs: a maximal run of land or shore points is sent to
		// the land noise as one slice, then a run of deep-sea points is skipped. Example with
		// shapes [0.5, 0.1, -2, -0.3]: points 0 and 1 form a run of 2, point 2 is skipped, and
		// point 3 forms a run of 1.
		while (j < context.Count)
		{
			int begin = output.Begin + j;
			while (begin < end && output.Data[begin] >= -SeaLevelLeftSize)
			{
				begin++;
			}
			int runLength = begin - j - output.Begin;
			if (runLength > 0)
			{
				for (int k = 0; k < runLength; k++)
				{
					// The shape value becomes the y coordinate that the height noise samples.
					input.Data[input.Begin + j + k].y = output.Data[output.Begin + j + k];
				}
				// A child context sized to the run lets the land noise evaluate just this slice.
				ModuleComputeContext runContext = context.MakeChild(runLength);
				this._landHeightMapNoise.GetValue(input.Slice(j), landHeights.Slice(j), ref runContext);
				j += runLength;
			}
			while (begin < end && output.Data[begin] < -SeaLevelLeftSize)
			{
				begin++;
			}
			// Moves j to the first point not yet classified.
			j = begin - output.Begin;
		}
		ModuleOutput seaHeights = context.AllocateTempOutput();
		// Same run walk for the sea noise, covering every point with shape below 0, including the
		// shore band that the land pass also covered.
		int l = 0;
		while (l < context.Count)
		{
			int begin2 = output.Begin + l;
			while (begin2 < end && output.Data[begin2] < 0f)
			{
				begin2++;
			}
			int runLength = begin2 - l - output.Begin;
			if (runLength > 0)
			{
				for (int m = 0; m < runLength; m++)
				{
					input.Data[input.Begin + l + m].y = output.Data[output.Begin + l + m];
				}
				ModuleComputeContext runContext = context.MakeChild(runLength);
				this._seaHeightMapNoise.GetValue(input.Slice(l), seaHeights.Slice(l), ref runContext);
				l += runLength;
			}
			while (begin2 < end && output.Data[begin2] >= 0f)
			{
				begin2++;
			}
			l = begin2 - output.Begin;
		}
		// The final pass walks three run kinds in a fixed order per iteration: land (shape at or
		// above 0), deep sea (below -SeaLevelLeftSize), then shore. Each point belongs to exactly
		// one kind, so every iteration advances offset and the loop ends.
		int offset = 0;
		while (offset < context.Count)
		{
			int begin3 = output.Begin + offset;
			while (begin3 < end && output.Data[begin3] >= 0f)
			{
				begin3++;
			}
			int runLength = begin3 - offset - output.Begin;
			if (runLength > 0)
			{
				// Flat worlds ignore the land noise and set every land point to 1.
				if (this._heightFlat)
				{
					int n = offset;
					int runEnd = n + runLength;
					while (n < runEnd)
					{
						output.Data[output.Begin + n] = 1f;
						n++;
					}
				}
				else
				{
					float peak = this._heighestPeak;
					int n = offset;
					int runEnd = n + runLength;
					while (n < runEnd)
					{
						float height = landHeights.Data[landHeights.Begin + n];
						// A height above the peak becomes the peak plus a Perlin wobble sampled at
						// x and z times 0.02, with the height as the middle coordinate, so the
						// capped area is not a flat plateau.
						if (height > peak)
						{
							float wobble = PerlinSimplexNoise.noise(input.Data[input.Begin + n].x * 0.02f, height, input.Data[input.Begin + n].z * 0.02f);
							output.Data[output.Begin + n] = peak + wobble;
						}
						else
						{
							output.Data[output.Begin + n] = height;
						}
						n++;
					}
				}
				offset += runLength;
			}
			while (begin3 < end && output.Data[begin3] < -SeaLevelLeftSize)
			{
				begin3++;
			}
			runLength = begin3 - offset - output.Begin;
			if (runLength > 0)
			{
				// Deep-sea heights below the negated depth limit are pinned to it plus a wobble at
				// half the land frequency (0.01).
				float depth = -this._deepestDepth;
				int n = offset;
				int runEnd = n + runLength;
				while (n < runEnd)
				{
					float height = seaHeights.Data[seaHeights.Begin + n];
					if (height < depth)
					{
						float wobble = PerlinSimplexNoise.noise(input.Data[input.Begin + n].x * 0.01f, height, input.Data[input.Begin + n].z * 0.01f);
						output.Data[output.Begin + n] = depth + wobble;
					}
					else
					{
						output.Data[output.Begin + n] = height;
					}
					n++;
				}
				offset += runLength;
			}
			while (begin3 < end && output.Data[begin3] >= -SeaLevelLeftSize && output.Data[begin3] < 0f)
			{
				begin3++;
			}
			runLength = begin3 - offset - output.Begin;
			if (runLength > 0)
			{
				int n = offset;
				int runEnd = n + runLength;
				while (n < runEnd)
				{
					// landWeight runs from 0 at shape -SeaLevelLeftSize to 1 at shape 0, so the
					// shore joins pure sea to pure land without a jump. Example: shape -0.2 gives
					// (-0.2 + 0.8) / 0.8 = 0.75, so the height is 0.75 times land plus 0.25 times
					// sea. Blended heights are not clamped.
					float landWeight = (output.Data[output.Begin + n] - -SeaLevelLeftSize) / SeaLevelLeftSize;
					output.Data[output.Begin + n] = landWeight * landHeights.Data[landHeights.Begin + n] + (1f - landWeight) * seaHeights.Data[seaHeights.Begin + n];
					n++;
				}
				offset += runLength;
			}
		}
		// Temporaries are freed in the reverse of their allocation order.
		context.FreeTempOutput(seaHeights);
		context.FreeTempOutput(landHeights);
	}

	/// <summary>
	/// Wraps plain arrays as a batch over [start, end) with a root context of end - start points,
	/// disposed once the call returns. The input array is modified in place as in GetRealHeight.
	/// </summary>
	public override void GetHeight(Vector3[] input, float[] output, int start, int end)
	{
		ModuleInput input2 = new ModuleInput(input, start);
		ModuleOutput output2 = new ModuleOutput(output, start);
		ModuleComputeContext context = new ModuleComputeContext(end - start, 16);
		this.GetHeight(input2, output2, ref context);
		context.DisposeRootContext();
	}

	public override void GetHeight(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
	{
		this.GetRealHeight(input, output, ref context);
		// The offset loop is skipped when the vertical world offset is zero.
		if (this.WorldOffset.y != 0)
		{
			int i = output.Begin;
			int end = i + context.Count;
			while (i < end)
			{
				output.Data[i] += this.WorldOffset.y;
				i++;
			}
		}
	}

	public override float GetHeight(int WorldX, int WorldZ)
	{
		// The sum is formed in double and cast back to float.
		return (float)((double)this.GetRealHeight((float)WorldX, (float)WorldZ) + (double)this.WorldOffset.y);
	}

	public override float GetHeight(float WorldX, float WorldZ)
	{
		return (float)((double)this.GetRealHeight(WorldX, WorldZ) + (double)this.WorldOffset.y);
	}

	/// <summary>
	/// Compares two float arrays over [begin, end) with exact equality and throws on the first
	/// difference. NaN never equals itself, so a NaN entry throws too.
	/// </summary>
	private static void EnsureRangeMatch(float[] a, float[] b, int begin, int end)
	{
		for (int i = begin; i < end; i++)
		{
			if (a[i] != b[i])
			{
				throw new Exception("mismatch");
			}
		}
	}

	/// <summary>
	/// Per-point form of the same computation on raw arrays. It finds land and sea runs using a
	/// runStart marker of -1, flushes the trailing run after each loop, then combines heights point
	/// by point. The temporaries are sized to output.Length so they share indices with start..end.
	/// </summary>
	private void GetRealHeightOld(Vector3[] input, float[] output, int start, int end)
	{
		float[] landHeights = Allocator.MallocArray<float>(output.Length);
		float[] seaHeights = Allocator.MallocArray<float>(output.Length);
		for (int i = start; i < end; i++)
		{
			input[i].x = input[i].x * this._noiseInputScale;
			input[i].z = input[i].z * this._noiseInputScale;
		}
		this._shapeMapNoise.GetValue(input, output, start, end);
		int runStart = -1;
		// Here y is set to the shape value for every point, not only for points inside a run.
		for (int j = start; j < end; j++)
		{
			input[j].y = output[j];
			if (output[j] >= -SeaLevelLeftSize)
			{
				if (runStart < 0)
				{
					runStart = j;
				}
			}
			else
			{
				if (runStart >= 0)
				{
					this._landHeightMapNoise.GetValue(input, landHeights, runStart, j);
					runStart = -1;
				}
			}
		}
		// Closes a run that reaches end, since the loop only closes runs when a point of the other
		// kind appears.
		if (runStart >= 0)
		{
			this._landHeightMapNoise.GetValue(input, landHeights, runStart, end);
			runStart = -1;
		}
		for (int k = start; k < end; k++)
		{
			input[k].y = output[k];
			if (output[k] < 0f)
			{
				if (runStart < 0)
				{
					runStart = k;
				}
			}
			else
			{
				if (runStart >= 0)
				{
					this._seaHeightMapNoise.GetValue(input, seaHeights, runStart, k);
					runStart = -1;
				}
			}
		}
		if (runStart >= 0)
		{
			this._seaHeightMapNoise.GetValue(input, seaHeights, runStart, end);
			runStart = -1;
		}
		for (int l = start; l < end; l++)
		{
			if (output[l] >= 0f)
			{
				if (this._heightFlat)
				{
					output[l] = 1f;
				}
				else
				{
					if (landHeights[l] > this._heighestPeak)
					{
						float wobble = PerlinSimplexNoise.noise(input[l].x * 0.02f, landHeights[l], input[l].z * 0.02f);
						output[l] = this._heighestPeak + wobble;
					}
					else
					{
						output[l] = landHeights[l];
					}
				}
			}
			else
			{
				if (output[l] < -SeaLevelLeftSize)
				{
					if (seaHeights[l] < -this._deepestDepth)
					{
						float wobble = PerlinSimplexNoise.noise(input[l].x * 0.01f, seaHeights[l], input[l].z * 0.01f);
						output[l] = -this._deepestDepth + wobble;
					}
					else
					{
						output[l] = seaHeights[l];
					}
				}
				else
				{
					float landWeight = (output[l] - -SeaLevelLeftSize) / SeaLevelLeftSize;
					output[l] = landWeight * landHeights[l] + (1f - landWeight) * seaHeights[l];
				}
			}
		}
		Allocator.FreeArray<float>(landHeights);
		Allocator.FreeArray<float>(seaHeights);
	}

	/// <summary>
	/// Width of the shore band below shape 0 in which land and sea heights are blended.
	/// </summary>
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
	/// <summary>
	/// These three initializers are overwritten by the constructor, which assigns all of them on
	/// every path.
	/// </summary>
	private readonly float _noiseInputScale = 0.75f;
	private readonly float _heighestPeak = 102f;
	private readonly float _deepestDepth = 18f;
}
