/// <summary>
/// Extensions of engine objects.
/// </summary>
public static class UnityObjectExtensions
{
	/// <summary>
	/// True when the object is null or has been destroyed.
	/// </summary>
	public static bool IsNull(this UnityEngine.Object obj)
	{
		return obj == null;
	}
}
