using System.Collections.Generic;

/// <summary>
/// One scratch list per element type and thread, for results used right away.
/// </summary>
public static class StaticListInstance<T>
{
	[System.ThreadStatic]
	static List<T> _list;

	/// <summary>
	/// The calling thread's list, emptied.
	/// </summary>
	public static List<T> ClearAndGet()
	{
		if (_list == null)
			_list = new List<T>();
		_list.Clear();
		return _list;
	}
}
