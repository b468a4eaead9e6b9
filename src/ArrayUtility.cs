using System;
using System.Collections.Generic;

/// <summary>
/// Helpers for plain arrays, including arrays used as lists with a separate count.
/// </summary>
public static class ArrayUtility
{
	public static void Fill<T>(T[] array, T value)
	{
		for (int i = 0; i < array.Length; i++)
			array[i] = value;
	}

	/// <summary>
	/// Sets count bytes from start to value.
	/// </summary>
	public static void Memset(byte[] array, byte value, int start, int count)
	{
		for (int i = start; i < start + count; i++)
			array[i] = value;
	}

	/// <summary>
	/// A new array with item added at the end.
	/// </summary>
	public static T[] Add<T>(T[] array, T item)
	{
		int length = array != null ? array.Length : 0;
		var result = new T[length + 1];
		if (length > 0)
			Array.Copy(array, result, length);
		result[length] = item;
		return result;
	}

	/// <summary>
	/// Appends item to the first count elements of array, doubling the array when it is full.
	/// </summary>
	public static void Add<T>(ref T[] array, T item, ref int count)
	{
		if (array == null)
			array = new T[4];
		else if (count == array.Length)
			Array.Resize(ref array, Math.Max(4, array.Length * 2));
		array[count++] = item;
	}

	/// <summary>
	/// Removes the element at index from the first count elements by moving the last one into its place.
	/// </summary>
	public static void RemoveViaEndSwap<T>(T[] array, int index, ref int count)
	{
		count--;
		array[index] = array[count];
		array[count] = default(T);
	}

	public static int FindIndex<T>(T[] array, Predicate<T> match)
	{
		return Array.FindIndex(array, match);
	}

	public static T Find<T>(this T[] array, Predicate<T> match, T notFound)
	{
		int index = Array.FindIndex(array, match);
		return index >= 0 ? array[index] : notFound;
	}

	/// <summary> The item as a one-element array, to be joined with other sequences. </summary>
	public static T[] AsOption<T>(this T item)
	{
		return new T[] { item };
	}

	public static int FindIndexReferenceEquals<T>(T[] array, T item) where T : class
	{
		for (int i = 0; i < array.Length; i++)
			if (ReferenceEquals(array[i], item))
				return i;
		return -1;
	}

	/// <summary>
	/// The arrays one after another in one array.
	/// </summary>
	public static T[] JoinArray<T>(IEnumerable<T[]> arrays)
	{
		var result = new List<T>();
		foreach (var array in arrays)
			result.AddRange(array);
		return result.ToArray();
	}
}
