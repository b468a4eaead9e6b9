/*
 * Gives direct access to a List<T>'s private backing array and size through two small IL methods
 * emitted once per element type. Other helpers build on these to hand whole arrays between lists,
 * SList values and the Allocator without copying. The setter returns the array it replaced, so its
 * caller takes charge of that array. Alongside are stack-style helpers, swap removal, a per-key
 * fold and a spinlock-guarded per-type stack of cleared lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

/// Collection of utility methods for working Lists.
public static class ListUtility
{

	/// <summary>
	/// The static constructor runs once per closed type, so the field lookup and IL emission happen
	/// once per T and both delegates serve every later call.
	/// </summary>
	private class Impl<T>
	{
		public delegate T[] GetDataDelegate(List<T> list);
		public static GetDataDelegate GetDataImpl;

		/// <summary>
		/// Stores newData as the list's array and newCount as its size, and returns the array it
		/// replaced; newCount is not checked against newData.Length, so callers must keep it in
		/// range.
		/// </summary>
		public delegate T[] SetDataDelegate(List<T> list, T[] newData, int newCount);
		public static SetDataDelegate SetDataImpl;

		static Impl()
		{
			// Both lookups rely on List<T> having private instance fields with exactly these
			// names.
			FieldInfo itemsField = typeof(List<T>).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance);
			FieldInfo sizeField = typeof(List<T>).GetField("_size", BindingFlags.NonPublic | BindingFlags.Instance);

			string iname = typeof(T).Name;

			ILGenerator il = null;

			// The final true lets the emitted IL skip visibility checks, which is what lets it
			// read and write the private fields.
			DynamicMethod getter = new DynamicMethod(String.Format("GetListData{0}", iname), typeof(T[]), new Type[] { typeof(List<T>) }, true);
			il = getter.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, itemsField);
			il.Emit(OpCodes.Ret);
			GetDataImpl = (GetDataDelegate)getter.CreateDelegate(typeof(GetDataDelegate));

			DynamicMethod setter = new DynamicMethod(String.Format("SetListData{0}", iname), typeof(T[]), new Type[] { typeof(List<T>), typeof(T[]), typeof(int) }, true);
			il = setter.GetILGenerator();
			// The old _items is pushed first and stays on the evaluation stack beneath the two
			// stores, so it becomes the return value.
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, itemsField);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Stfld, itemsField);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_2);
			il.Emit(OpCodes.Stfld, sizeField);
			il.Emit(OpCodes.Ret);
			SetDataImpl = (SetDataDelegate)setter.CreateDelegate(typeof(SetDataDelegate));
		}
	}

	public static T[] SetData<T>(List<T> list, T[] newData, int newCount)
	{
		return Impl<T>.SetDataImpl(list, newData, newCount);
	}

	public static T[] GetData<T>(this List<T> list)
	{
		return Impl<T>.GetDataImpl(list);
	}

	/// <summary>
	/// Removes the item at index by moving the last item into its place, so the order is not kept.
	/// </summary>
	public static void RemoveAtViaEndSwap<T>(this List<T> list, int index)
	{
		// Runs in constant time because removing the last element shifts nothing; when index is
		// already the last one it is copied onto itself and then removed. On an empty list last is
		// -1 and the indexer throws.
		int last = list.Count - 1;
		list[index] = list[last];
		list.RemoveAt(last);
	}

	public static T Back<T>(this List<T> list)
	{
		return list[list.Count - 1];
	}

	public static void PushBack<T>(this List<T> list, T item)
	{
		list.Add(item);
	}

	public static void PopBack<T>(this List<T> list)
	{
		list.RemoveAt(list.Count - 1);
	}

	/// <summary>
	/// Folds the items of each key separately: every key starts from seed and takes its items in order.
	/// The keys come in the order of their first item.
	/// </summary>
	public static Dictionary<TKey, TAcc> GroupwiseAggregate<T, TKey, TAcc>(this IEnumerable<T> items, Func<T, TKey> key, Func<T, TAcc, TAcc> aggregate, TAcc seed)
	{
		// For items 1, 2, 3, 4 with key x % 2, aggregate (x, acc) => acc + x and seed 0, the
		// result maps 1 to 4 and 0 to 6.
		var result = new Dictionary<TKey, TAcc>();
		foreach (T item in items)
		{
			TKey k = key(item);
			TAcc acc;
			// The same seed value starts every group, so an aggregate that mutates a
			// reference-type seed shares those changes across groups.
			if (!result.TryGetValue(k, out acc))
				acc = seed;
			result[k] = aggregate(item, acc);
		}
		return result;
	}

	/// <summary>
	/// Exchanges the items at the two indices.
	/// </summary>
	public static void Swap<T>(this List<T> list, int first, int second)
	{
		T item = list[first];
		list[first] = list[second];
		list[second] = item;
	}

	/// <summary>
	/// Raising Capacity first guarantees the backing array has at least count slots; the size is
	/// then set on that same array, so slots past the old count appear with whatever they already
	/// hold, and shrinking only lowers the size.
	/// </summary>
	public static void SetCount<T>(List<T> list, int count) where T : struct
	{
		if(list.Capacity < count)
			list.Capacity = count;
		Impl<T>.SetDataImpl(list, Impl<T>.GetDataImpl(list), count);
	}

	/// Dumps data array of given list to pool.	
	public static void PoolDataArray<T>(this List<T> list) where T : struct
	{
		// The list is left empty but usable on the shared empty array; the old array goes to
		// Allocator.FreeArray only when it has 32 or more slots, and smaller ones are left to the
		// garbage collector.
		T[] data = SetData(list, EmptyArray<T>.Instance, 0);
		if (data.Length >= 32)
		{
			Allocator.FreeArray(data);
		}
	}

	/// Returns pooled list
	public static List<T> GetPooledSizedList<T>(int capacity, int size) where T : struct
	{
		// The empty starting array returned by SetData is discarded; size must not exceed the
		// length of the array the Allocator returns.
		List<T> list = new List<T>(0);
		SetData(list, Allocator.MallocArray<T>(capacity), size);
		return list;
	}

    public static List<T> ReleaseDataToList<T>(ref SList<T> source) where T : struct
	{
        List<T> list = new List<T>();
        ReleaseDataToList(ref source, list);
        return list;
	}

	public static T[] ReleaseDataToList<T>(ref SList<T> source, List<T> destination) where T : struct
	{
		// Count and array are read before source.Set replaces its data, and the destination's
		// previous array is returned for the caller to deal with.
		int count = source.Count;
		T[] data = source.Data;
		source.Set(EmptyArray<T>.Instance);
		
		return SetData(destination, data, count);
	}
    
    public static void ReleaseDataToList<T>(ref SList<T> source, ref SList<T> destination) where T : struct
    {
        // Copies the SList value across and resets source to Empty, so source no longer refers to
        // the data.
        destination = source;
        source = SList<T>.Empty;
    }

	//------------------------------------------------------------------------------

	private class ListCache<T>
	{
		/// <summary>
		/// One stack and one lock per T, both set up in the static constructor.
		/// </summary>
		static private Spinlock _lock;
		static private Stack<List<T>> _cache;

		static ListCache()
		{
			_cache = new Stack<List<T>>();
			_lock = Spinlock.INITILIZER;
		}

		static public List<T> Acquire()
		{
			List<T> list = null;
			// The lock is released on both paths, and a fresh list is allocated only after
			// release.
			_lock.Acquire();
			if (_cache.Count > 0)
			{
				list = _cache.Pop();
				_lock.Release();
			}
			else
			{
				_lock.Release();
				list = new List<T>();
			}
			return list;
		}

		static public void Release(List<T> list)
		{
			// Clearing before taking the lock keeps the locked section down to the push; the list
			// keeps its capacity for reuse.
			list.Clear();
			_lock.Acquire();
			_cache.Push(list);
			_lock.Release();
		}
	}
}
