/*
 * Holds a minimum/maximum box and draws random floats or vectors inside it. Every sampler reads
 * the cached Range, so Init must run after Min or Max change. When Enabled is false, a sampler
 * returns Min or one of its components. With UseXOnly set, a single x draw is applied to all three
 * axes.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Random values between a minimum and a maximum vector
/// </summary>
[Serializable]
public class RandomInfo
{
	public bool Enabled;
	public bool UseXOnly;

	public Vector3 Min = Vector3.zero;
	public Vector3 Max = Vector3.zero;

	[XmlIgnore]
	[HideInInspector]
	public Vector3 Range;

	public RandomInfo()
	{
	}

	public void Init()
	{
		// Range is excluded from XML and is not copied by CopyFrom, so call this after loading or
		// copying. For example, Min (1,0,0) and Max (3,2,0) give Range (2,2,0).
		Range = Max - Min;
	}

	public void CopyFrom(RandomInfo Other)
	{
		Enabled = Other.Enabled;
		UseXOnly = Other.UseXOnly;
		Min = Other.Min;
		Max = Other.Max;
	}

	public float RandomF(FastRandom Random)
	{
		if (!Enabled)
			return Min.x;

		// Scales the draw by Range.x and offsets it by Min.x. With Range.x 2, Min.x 1 and a draw
		// of 0.25, the result is 1.5.
		return Range.x * Random.randomPosFloat() + Min.x;
	}

	public float RandomF(ref SFastRandom Random)
	{
		if (!Enabled)
			return Min.x;
		
		return Range.x * Random.randomPosFloat() + Min.x;
	}

	public float RandomF(float Random)
	{
		if (!Enabled)
			return Min.x;
		
		// The argument is used directly as the fraction, so 0 maps to Min.x and 1 maps to Max.x.
		return Range.x * Random + Min.x;
	}

	/// <summary>
	/// Make a new vector3 with specific parameters
	/// </summary>
	public Vector3 Random(FastRandom Random)
	{
		if (!Enabled)
			return Min;

		float RandomX = Range.x * Random.randomPosFloat();

		if (UseXOnly)
			return new Vector3(RandomX + Min.x, RandomX + Min.x, RandomX + Min.x);
		else
			return new Vector3(
				RandomX + Min.x,
				(Range.y == 0 ? 0 : Range.y * Random.randomPosFloat()) + Min.y,
				(Range.z == 0 ? 0 : Range.z * Random.randomPosFloat()) + Min.z);
	}

	public Vector3 Random(ref SFastRandom Random)
	{
		if (!Enabled)
			return Min;
		
		float RandomX = Range.x * Random.randomPosFloat();

		if (UseXOnly)
			return new Vector3(RandomX + Min.x, RandomX + Min.x, RandomX + Min.x);
		else
			return new Vector3(
				RandomX + Min.x,
				(Range.y == 0 ? 0 : Range.y * Random.randomPosFloat()) + Min.y,
				(Range.z == 0 ? 0 : Range.z * Random.randomPosFloat()) + Min.z);
	}

	public Vector3 Random(float Random)
	{
		if (!Enabled)
			return Min;
		
		float RandomX = Range.x * Random;

		if (UseXOnly)
			return new Vector3(RandomX + Min.x, RandomX + Min.x, RandomX + Min.x);
		else
			return new Vector3(
				RandomX + Min.x,
				(Range.y == 0 ? 0 : Range.y * Random) + Min.y,
				(Range.z == 0 ? 0 : Range.z * Random) + Min.z);
	}

	public float RandomY(float Random)
	{
		if (!Enabled)
			return Min.y;
		
		return Range.y * Random + Min.y;
	}

	/// <summary>
	/// Make a new vector3 with specific parameters
	/// </summary>
	public void Random(ref SFastRandom Random, ref Vector3 Vector)
	{
		// always works
		Vector.x = Min.x;
		Vector.y = Min.y;
		Vector.z = Min.z;

		if (!Enabled)
			return;

		float RandomX = Range.x * Random.randomPosFloat();
		if (!UseXOnly)
		{
			Vector.x += RandomX;
			// Unlike the returning overloads, this draws for every axis even when its range is
			// zero, so it always takes three values.
			Vector.y += Range.y * Random.randomPosFloat();
			Vector.z += Range.z * Random.randomPosFloat();
		}
		else
		{
			Vector.x += RandomX;
			Vector.y += RandomX;
			Vector.z += RandomX;
		}
	}
}
