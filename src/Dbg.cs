using System.Diagnostics;

/// <summary>
/// Debug checks compiled into development builds only.
/// </summary>
public static class Dbg
{
	[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
	public static void Assert(bool condition)
	{
		if (!condition)
			UnityEngine.Debug.LogError("Assertion failed");
	}
}
