/*
 * Creates a GameObject named after T unless a name is given, adds T, and marks both to survive
 * scene loads.
 */
using UnityEngine;

public static class PersistentObjectUtility
{
	public static T CreatePersistentGoWithBehavior<T>(string name = null) where T : MonoBehaviour
	{
		if (name == null)
			name = typeof(T).Name;
		var go = new GameObject(name);
		var b = go.AddComponent<T>();

		GameObject.DontDestroyOnLoad(go);
		GameObject.DontDestroyOnLoad(b);
		return b;
	}
}
