using UnityEngine;

/// <summary>
/// A MonoBehaviour of which one instance at a time is the Instance. The instance registers itself with
/// SingletonInit (from Awake or OIAwake) and unregisters with SingletonDestroy.
/// </summary>
public abstract class CSingleton<T> : MonoBehaviour where T : CSingleton<T>
{
	public static T Instance { get; set; }

	/// <summary>
	/// Makes instance the Instance. Returns false, leaving the current Instance in place, when another instance
	/// already holds it; failOnDupes logs that as an error. persistent keeps nothing across scene loads: the play
	/// scene's canvas, StartUp's systems and the music manager pass it and are built anew with each play, and what
	/// the game keeps (CControls, ServerMonitorBridge) it passes to DontDestroyOnLoad itself.
	/// </summary>
	public bool SingletonInit(T instance, bool persistent = false, bool failOnDupes = false)
	{
		if (Instance != null && Instance != instance)
		{
			if (failOnDupes)
				Debug.LogError(string.Format("Second instance of singleton {0}", typeof(T).Name));
			return false;
		}
		Instance = instance;
		return true;
	}

	/// <summary>
	/// Clears the Instance when this object holds it; returns false otherwise.
	/// </summary>
	public bool SingletonDestroy()
	{
		if (Instance != this)
			return false;
		Instance = null;
		return true;
	}
}
