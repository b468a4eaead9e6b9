using System;
using System.Collections.Generic;

/// <summary>
/// Pool of reusable objects that any thread may use. Holds at most maxSize released objects; more are dropped.
/// </summary>
public class ThreadSafeObjectPool<T> where T : class
{
	private readonly Func<T> _create;
	private readonly int _maxSize;
	private readonly Stack<T> _free = new Stack<T>();

	public ThreadSafeObjectPool(Func<T> create, int maxSize)
	{
		_create = create;
		_maxSize = maxSize;
	}

	public T Acquire()
	{
		lock (_free)
		{
			if (_free.Count > 0)
				return _free.Pop();
		}
		return _create();
	}

	public void Release(T obj)
	{
		lock (_free)
		{
			if (_free.Count < _maxSize)
				_free.Push(obj);
		}
	}
}
