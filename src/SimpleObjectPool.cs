using System.Collections.Generic;

/// <summary>
/// Pool of reusable objects for the main thread. Objects come back as they were released.
/// </summary>
public class SimpleObjectPool<T> where T : class, new()
{
	public static readonly SimpleObjectPool<T> Global = new SimpleObjectPool<T>();

	private readonly Stack<T> _free = new Stack<T>();

	public T Acquire()
	{
		return _free.Count > 0 ? _free.Pop() : new T();
	}

	public void Release(T obj)
	{
		_free.Push(obj);
	}
}
