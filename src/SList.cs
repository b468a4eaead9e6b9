using System;

/// <summary>
/// A growable list of value types with direct access to its backing array.
/// </summary>
public struct SList<T>  where T : struct
{
	/// <summary>
	/// Fields are public for direct access; _length must equal _data.Length and _count must not
	/// exceed it.
	/// </summary>
	public T[] _data;
	public int _count;
	public int _length;

	/// <summary>
	/// Initializes a new instance of the <see cref="SList{T}"/> struct,
	/// from the capacity value specified.
	/// </summary>
	/// <param name="Capacity">Capacity.</param>
	public SList(int Capacity)
	{
		_count = 0;
		_data = Allocator.MallocArray<T>(Capacity);
		_length = _data.Length;
	}

	/// <summary>
	/// Useful shortcut for creating an empty SList.
	/// </summary>
	/// <value>The empty.</value>
	public static SList<T> Empty
	{
		get
		{
			// Shares one empty array instance; ClearAndRelease avoids freeing it by checking
			// _length first.
			return new SList<T>() { _data = EmptyArray<T>.Instance, _length = 0, _count = 0 };
		}
	}

	/// <summary>
	/// Gets or sets the element at index.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public T this[int id]
	{
		get { return _data[id]; }
		set { _data[id] = value; }
	}

	/// <summary>
	/// Capacity never drops below 32 and is rounded up to a power of two: 33 becomes 64, 64 stays
	/// 64.
	/// </summary>
	void Grow(int atLeastTo)
	{
		// defaults to atLeastTo if its over 32
		int NewLen = atLeastTo > 32 ? 
			(Mathfx.IsPowerOf2(atLeastTo) ? atLeastTo :
				Mathfx.NextPowerOf2(atLeastTo)) : 32;

		// allocate a new arrayu
		T[] NewArray = Allocator.MallocArray<T>(NewLen);

		//copy the existing data over into the new list
		System.Array.Copy(_data, 0, NewArray, 0, Count);

		//discard our old array
		Allocator.FreeArray<T>(_data);

		//set our data to point at the new list
		_data = NewArray; // it's easy to remeber  but not thread safe
		_length = NewLen;
	}

	/// <summary>
	/// Add the specified value.
	/// </summary>
	/// <param name="value">Value.</param>
	public void Add(T value)
	{
		// Growing from an empty list asks for 0, which Grow raises to 32.
		if (_length == _count)
			Grow(_length * 2);

		// fast get n set
		_data[_count++] = value;
	}

	/// <summary>
	/// Performs no capacity check; the caller must have reserved room, for example with
	/// ReserveExtra.
	/// </summary>
	public void AddSafe(T value)
	{
		_data[_count++] = value;
	}

	/// <summary>
	/// Add all of the arrays values to the list.
	/// </summary>
	/// <param name="values">Values.</param>
	public void AddRange(T[] values, int offset, int copyCount)
	{
		//if the initial length is not large enough to to contain the old list + new list, then expand it
		if (_count + copyCount >= _length)
			Grow((int)((_count + copyCount) * 1.25f));

		//copy the new items onto the end of our list
		Array.Copy(values, offset, _data, _count, copyCount);

		//set the maxContained to the new length
		_count += copyCount;
	}

	/// <summary>
	/// Adds the contents of another SList to the current SList.
	/// </summary>
	/// <param name="values">Values.</param>
	public void AddRange(SList<T> values)
	{
		AddRange(values._data, 0, values._count);
	}

	/// <summary>
	/// Takes the array as is, without copying, and treats every slot as used.
	/// </summary>
	public void Set(T[] values)
	{
		_data = values;
		_length = values.Length;
		_count = _length;
	}

	/// <summary>
	/// Clears out the SList but keeps all of the memory.
	/// </summary>
	public void Clear()
	{
		_count = 0;
	}

	/// <summary>
	/// Clears out the SList and frees all of the memory.
	/// </summary>
	public void ClearAndRelease()
	{
		_count = 0;
		if (_length > 0)
			Allocator.FreeArray(_data);
		Set(EmptyArray<T>.Instance);
	}

	/// <summary>
	/// Converts the elements of the current SList to a new array.
	/// </summary>
	public T[] ToArray()
	{
		// An empty list returns null, not an empty array.
		if (Count == 0)
			return null;

		var copy = new T[Count];
		Array.Copy(_data, copy, Count);
		return copy;
	}

	public void ReserveExtra(int Size)
	{
		ReserveUpTo(Size + _count);
	}

	/// <summary>
	/// if Size is bigger than the commited 
	/// list, this will automatically grow
	/// it proper away
	/// </summary>
	/// <param name="Size"></param>
	public void ReserveUpTo(int Size)
	{
		if (Size > _length)
			Grow(Size);
	}

	/// <summary>
	/// Adds a number of elements to the list.
	/// </summary>
	/// <param name="nElements">NO elements.</param>
	public void AddUninitialized(int nElements)
	{
		// New slots hold whatever the backing array already contained.
		if (nElements + _count > _length)
			Grow(nElements + _count); //ensure that the allocator has will have enough room

		_count += nElements;
	}

	/// <summary>
	/// Removes an element at a specific index via end swapping.
	/// </summary>
	/// <param name="index">The index of the element to be removed.</param>
	public void RemoveAtViaEndSwap(int index)
	{
		if ((index < 0) | (index >= _count))
			throw new ArgumentOutOfRangeException("index");

		//swap the back and the index to be destroied - then simply resize the array
		//using index will effectively swap the index with the last index (count)
		Swapper.Swap(ref _data[index], ref _data[_count - 1]);
		// fast count getter n setter
		_count -= 1;
	}


	/// <summary>
	/// Gets the amount of items contained in the array.
	/// </summary>
	/// <value>The count.</value>
	public int Count
	{
		get { return _count; }
		// The setter is unchecked; values past _length let indexing read beyond the used data.
		set { _count = value; }
	}

	/// <summary>
	/// Gets the raw data.
	/// </summary>
	/// <value>The data.</value>
	public T[] Data
	{
		get { return _data; }
	}

	/// <summary>
	/// Returns the count.
	/// </summary>
	/// <value>The length.</value>
	public int Length
	{
		// Despite its name this returns the element count, not the capacity.
		get { return _count; }
	}
}
