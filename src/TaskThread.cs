using System.Collections.Generic;

/// <summary>
/// A thread that runs tasks, with per-thread scratch objects the tasks keep between runs. Only
/// the owning thread touches its locals, so they need no lock.
/// </summary>
public class TaskThread
{
	readonly Dictionary<object, object> _locals = new Dictionary<object, object>();

	public object GetThreadLocal(object key)
	{
		object value;
		_locals.TryGetValue(key, out value);
		return value;
	}

	public void SetThreadLocal(object key, object value)
	{
		_locals[key] = value;
	}

	public T GetOrCreateThreadLocal<T>() where T : class, new()
	{
		T value = GetThreadLocal(typeof(T)) as T;
		if (value == null)
		{
			SetThreadLocal(typeof(T), value = new T());
		}
		return value;
	}
}
