/// <summary>
/// Exchanges two values.
/// </summary>
public static class Swapper
{
	public static void Swap<T>(ref T a, ref T b)
	{
		T tmp = a;
		a = b;
		b = tmp;
	}
}
