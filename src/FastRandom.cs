/*
 * Gives a generator a reference form: every method forwards to the single _rng field, so all
 * holders of one FastRandom reference draw from one shared sequence.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reference-type form of SFastRandom, for generators that are shared or kept in collections.
/// </summary>
public class FastRandom
{
	/// <summary>
	/// The one generator state. Every method below reads and advances it, so the order of calls
	/// decides which numbers each caller receives.
	/// </summary>
	SFastRandom _rng;

	public FastRandom(long seed)
	{
		_rng = new SFastRandom(seed);
	}

	public int randomInt() { return _rng.randomInt(); }

	public int randomIntAbs(int max) { return _rng.randomIntAbs(max); }

	public float randomFloatAbs() { return _rng.randomFloatAbs(); }

	public float randomPosFloat() { return _rng.randomPosFloat(); }

	public int Range(int min, int max) { return _rng.Range(min, max); }

	public float Range(float min, float max) { return _rng.Range(min, max); }

	public Vector3 randomVector3f() { return _rng.randomVector3f(); }

	public Vector2 randomFullCircle() { return _rng.randomFullCircle(); }

	public Vector3 OnUnitSphere() { return _rng.OnUnitSphere(); }

	public object RouletteWheelSelection(IList<IRouletteWheelPair> pairs) { return _rng.RouletteWheelSelection(pairs); }
}
