using System;

/// <summary>
/// A function taking a value, with the state it is called with. The default value does nothing when invoked.
/// </summary>
public struct Callback<T>
{
	readonly Action<T, object> _function;
	readonly object _state;

	public Callback(Action<T, object> function, object state)
	{
		_function = function;
		_state = state;
	}

	public void Invoke(T value)
	{
		if (_function != null)
			_function(value, _state);
	}
}
