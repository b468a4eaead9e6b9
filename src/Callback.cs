using System;

/// <summary>
/// A function with the state it is called with, kept without allocating a closure. The default value does
/// nothing when invoked.
/// </summary>
public struct Callback
{
	readonly Action<object> _function;
	readonly object _state;

	public static readonly Callback Empty = default(Callback);

	public Callback(Action<object> function) : this(function, null)
	{
	}

	public Callback(Action<object> function, object state)
	{
		_function = function;
		_state = state;
	}

	public void Invoke()
	{
		if (_function != null)
			_function(_state);
	}
}
