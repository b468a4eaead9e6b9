using System;
using System.Collections.Generic;

/// <summary>
/// Pool of arrays by element type and exact length, shared by all threads. A freed array is cleared before it is
/// pooled, so the pool keeps nothing alive that the array referred to (a world's terrain blocks).
/// </summary>
public static class Allocator
{
	static class Pool<T>
	{
		public static readonly Dictionary<int, Stack<T[]>> Free = new Dictionary<int, Stack<T[]>>();
	}

	public static T[] MallocArray<T>(int length)
	{
		if (length == 0)
			return EmptyArray<T>.Instance;
		lock (Pool<T>.Free)
		{
			Stack<T[]> stack;
			if (Pool<T>.Free.TryGetValue(length, out stack) && stack.Count > 0)
				return stack.Pop();
		}
		return new T[length];
	}

	public static void FreeArray<T>(T[] array)
	{
		if (array == null || array.Length == 0)
			return;
		Array.Clear(array, 0, array.Length);
		lock (Pool<T>.Free)
		{
			Stack<T[]> stack;
			if (!Pool<T>.Free.TryGetValue(array.Length, out stack))
				Pool<T>.Free[array.Length] = stack = new Stack<T[]>();
			stack.Push(array);
		}
	}

	/// <summary>
	/// A pooled array of the new length holding the old array's content (as much as fits); the old array goes back
	/// to the pool. With cleanAlloc the elements past the old content are cleared.
	/// </summary>
	public static T[] ReallocArray<T>(T[] array, int length, bool cleanAlloc)
	{
		T[] result = MallocArray<T>(length);
		int kept = array != null ? Math.Min(array.Length, length) : 0;
		if (kept > 0)
			Array.Copy(array, result, kept);
		if (cleanAlloc && length > kept)
			Array.Clear(result, kept, length - kept);
		FreeArray(array);
		return result;
	}
}
