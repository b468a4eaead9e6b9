namespace ylands
{
	/// <summary>
	/// One process-wide ThreadSafeObjectPool per type, for objects handed between the main thread
	/// and the terrain workers.
	/// </summary>
	public static class GlobalThreadSafePool<T> where T : class, new()
	{
		private static readonly ThreadSafeObjectPool<T> _pool = new ThreadSafeObjectPool<T>(() => new T(), 64);

		public static T Acquire()
		{
			return _pool.Acquire();
		}

		public static void Release(T obj)
		{
			_pool.Release(obj);
		}
	}
}
