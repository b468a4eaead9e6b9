/// <summary>
/// Creates boxes with the value's type inferred.
/// </summary>
public static class Box
{
	public static Box<T> Create<T>(T value)
	{
		return new Box<T>(value);
	}
}
