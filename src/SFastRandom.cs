using System;
using UnityEngine;

/// <summary>
/// Fast deterministic random numbers (SplitMix64): the same seed gives the same sequence on every machine. A value
/// type, so pass it by ref to keep drawing from one sequence; the default value is a valid generator with seed 0.
/// </summary>
public struct SFastRandom
{
	ulong _state;

	public SFastRandom(long seed)
	{
		_state = (ulong)seed;
	}

	public void InitSeed(long seed)
	{
		_state = (ulong)seed;
	}

	ulong Next()
	{
		_state += 0x9E3779B97F4A7C15UL;
		ulong z = _state;
		z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
		z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
		return z ^ (z >> 31);
	}

	/// <summary> A non-negative int. </summary>
	public int randomInt()
	{
		return (int)(Next() >> 33);
	}

	/// <summary> An int in [0, max). </summary>
	public int randomIntAbs(int max)
	{
		return max > 0 ? (int)((Next() >> 33) % (ulong)max) : 0;
	}

	/// <summary> A float in [0, 1). </summary>
	public float randomFloat()
	{
		return (Next() >> 40) * (1.0f / (1 << 24));
	}

	/// <summary> A float in [0, 1). </summary>
	public float randomFloatAbs()
	{
		return randomFloat();
	}

	/// <summary> A float in [0, 1). </summary>
	public float randomPosFloat()
	{
		return randomFloat();
	}

	/// <summary> An int in [min, max), or min when the range is empty. </summary>
	public int Range(int min, int max)
	{
		return max > min ? min + (int)((Next() >> 1) % (ulong)((long)max - min)) : min;
	}

	/// <summary> A float in [min, max). </summary>
	public float Range(float min, float max)
	{
		return min + (max - min) * randomFloat();
	}

	/// <summary> A vector with each component in [-1, 1). </summary>
	public Vector3 randomVector3f()
	{
		float x = Range(-1f, 1f);
		float y = Range(-1f, 1f);
		return new Vector3(x, y, Range(-1f, 1f));
	}

	/// <summary> A point spread evenly over the unit circle's area. </summary>
	public Vector2 randomFullCircle()
	{
		float angle = Range(0f, 2f * Mathf.PI);
		float radius = Mathf.Sqrt(randomFloat());
		return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
	}

	/// <summary> A point spread evenly over the unit sphere's surface. </summary>
	public Vector3 OnUnitSphere()
	{
		float z = Range(-1f, 1f);
		float angle = Range(0f, 2f * Mathf.PI);
		float r = Mathf.Sqrt(1f - z * z);
		return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
	}

	/// <summary> A unit vector in a random direction. </summary>
	public Vector3 randomDirection()
	{
		return OnUnitSphere();
	}

	/// <summary>
	/// Picks one pair's target with a chance proportional to its Probability; null when there is nothing to pick.
	/// </summary>
	public object RouletteWheelSelection(System.Collections.Generic.IList<IRouletteWheelPair> pairs)
	{
		float total = 0f;
		for (int i = 0; i < pairs.Count; i++)
			total += pairs[i].Probability;
		if (pairs.Count == 0 || total <= 0f)
			return null;
		float pick = Range(0f, total);
		for (int i = 0; i < pairs.Count; i++)
		{
			pick -= pairs[i].Probability;
			if (pick < 0f)
				return pairs[i].TargetObject;
		}
		return pairs[pairs.Count - 1].TargetObject;
	}
}
