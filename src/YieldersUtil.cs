using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared yield instructions for coroutines, so that waiting allocates nothing after the first use of a duration.
/// </summary>
public static class YieldersUtil
{
	public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();

	static readonly Dictionary<float, WaitForSeconds> _waitForSeconds = new Dictionary<float, WaitForSeconds>();

	public static WaitForSeconds WaitForSeconds(float seconds)
	{
		WaitForSeconds wait;
		if (!_waitForSeconds.TryGetValue(seconds, out wait))
			_waitForSeconds[seconds] = wait = new WaitForSeconds(seconds);
		return wait;
	}
}
