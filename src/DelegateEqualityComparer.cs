/*
 * Implements IEqualityComparer<T> by forwarding each call to one of the two functions given at
 * construction.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// An equality comparer made of two functions.
/// </summary>
public class DelegateEqualityComparer<T> : IEqualityComparer<T>
{
	readonly Func<T, T, bool> _equals;
	readonly Func<T, int> _getHashCode;

	/// <summary>
	/// The two functions must agree: any pair that equals accepts needs the same hash, or hashed
	/// collections miss matches.
	/// </summary>
	public DelegateEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
	{
		_equals = equals;
		_getHashCode = getHashCode;
	}

	public bool Equals(T x, T y)
	{
		return _equals(x, y);
	}

	public int GetHashCode(T obj)
	{
		return _getHashCode(obj);
	}
}
