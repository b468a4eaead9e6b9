/// <summary>
/// One process-wide ThreadSafeObjectPool per type, for objects made with their default
/// constructor.
/// </summary>
public static class GlobalThreadSafePool<T> where T : class, new()
{
	const int kMaxPooled = 16;

	static readonly ThreadSafeObjectPool<T> _pool = new ThreadSafeObjectPool<T>(() => new T(), kMaxPooled);

	public static T Acquire()
	{
		return _pool.Acquire();
	}

	public static void Release(T obj)
	{
		_pool.Release(obj);
	}
}
