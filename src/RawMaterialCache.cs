using UnityEngine;

/// <summary>
/// Hands out exclusive copies of shared materials, for changes that must not reach the other
/// users of the shared one (a terrain block's fade-in, an entity's temporary look). Each Acquire
/// gives a new copy; Release destroys the copy.
/// </summary>
public static class RawMaterialCache
{
	public static Material Acquire(Material source)
	{
		return new Material(source);
	}

	public static void Release(Material copy)
	{
		Object.Destroy(copy);
	}
}
