using UnityEngine;

/// <summary>
/// Log of the framework helpers (ZlibMgr, XmlMgr). Their routine messages are written only while
/// DrawLogs is set; errors always are.
/// </summary>
public static class GeneralLog
{
	public static bool DrawLogs;

	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}
}
