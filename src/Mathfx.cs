/// <summary>
/// Integer math helpers.
/// </summary>
public static class Mathfx
{
	public static bool IsPowerOf2(int value)
	{
		return value > 0 && (value & (value - 1)) == 0;
	}

	/// <summary>
	/// The smallest power of two above value.
	/// </summary>
	public static int NextPowerOf2(int value)
	{
		int result = 1;
		while (result <= value)
			result <<= 1;
		return result;
	}
}
