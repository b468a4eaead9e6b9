using UnityEngine;

/// <summary>
/// The game's log calls.
/// </summary>
public static class CDebug
{
	public static void Log(object message)
	{
		Debug.Log(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}

	/// <summary>
	/// Reports a value that a switch does not handle.
	/// </summary>
	public static void UnhandledCase(object value)
	{
		Debug.LogError("Unhandled case: " + value);
	}
}
