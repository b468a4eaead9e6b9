/// <summary>
/// A value held by reference, so that a coroutine or callback can hand a result back to its caller.
/// </summary>
public class Box<T>
{
	public T value;

	public Box(T value)
	{
		this.value = value;
	}
}
