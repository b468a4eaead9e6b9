using System;

/// <summary>
/// Min-heap of elements by float priority. Enqueue returns a handle (never 0) by which an element's priority can
/// be changed or the element removed while it is queued. The Unchecked calls assume the queue is not empty and the
/// handle is queued.
/// </summary>
public class FloatPriorityQueue<T>
{
	/// <summary> Heap slot of each handle; free handles hold the free list (see FloatPriorityQueueCommon). </summary>
	public int[] _handleToHeapIndex;
	public FloatPriorityQueueCommon.HeapEntry[] _heap;
	T[] _data;
	int _count;
	int _capacity;
	/// <summary> Head of the list of freed handles, -1 when empty. </summary>
	public int _freeHandleListHead = -1;
	/// <summary> Handles from here on have never been used. </summary>
	public int _freeHandleIndex = 1;

	public FloatPriorityQueue() : this(8)
	{
	}

	public FloatPriorityQueue(int capacity)
	{
		Resize(Math.Max(capacity, 2));
	}

	public int Count { get { return _count; } }

	/// <summary>
	/// Takes over a queue's state as read back from a save; slot 0 of the arrays is reserved.
	/// </summary>
	public void _Setup(int[] handleToHeapIndex, FloatPriorityQueueCommon.HeapEntry[] heap, T[] data, int count, int capacity, int freeListHead)
	{
		_handleToHeapIndex = handleToHeapIndex;
		_heap = heap;
		_data = data;
		_count = count;
		_capacity = capacity;
		_freeHandleListHead = freeListHead;
		_freeHandleIndex = capacity;
	}

	void Resize(int capacity)
	{
		Array.Resize(ref _handleToHeapIndex, capacity);
		Array.Resize(ref _heap, capacity);
		Array.Resize(ref _data, capacity);
		_capacity = capacity;
	}

	public void Clear()
	{
		Array.Clear(_data, 0, _data.Length);
		_count = 0;
		_freeHandleListHead = -1;
		_freeHandleIndex = 1;
	}

	public int Enqueue(float priority, T data)
	{
		int handle;
		if (_freeHandleListHead != -1)
		{
			handle = _freeHandleListHead;
			_freeHandleListHead = -2 - _handleToHeapIndex[handle];
		}
		else
		{
			if (_freeHandleIndex >= _capacity)
				Resize(_capacity * 2);
			handle = _freeHandleIndex++;
		}
		_data[handle] = data;
		_heap[_count].Key = priority;
		_heap[_count].HandleIndex = handle;
		_handleToHeapIndex[handle] = _count;
		_count++;
		SiftUp(_count - 1);
		return handle;
	}

	/// <summary>
	/// The lowest priority, and its element in data.
	/// </summary>
	public float PeekMinUnchecked(out T data)
	{
		data = _data[_heap[0].HandleIndex];
		return _heap[0].Key;
	}

	public T DequeueUnchecked()
	{
		T data = _data[_heap[0].HandleIndex];
		RemoveAt(0);
		return data;
	}

	public T Dequeue()
	{
		if (_count == 0)
			throw new InvalidOperationException("the queue is empty");
		return DequeueUnchecked();
	}

	bool IsQueued(int handle)
	{
		return handle > 0 && handle < _freeHandleIndex && _handleToHeapIndex[handle] >= 0 && _handleToHeapIndex[handle] < _count
			&& _heap[_handleToHeapIndex[handle]].HandleIndex == handle;
	}

	public void ChangeElementPriorityUnchecked(int handle, float priority)
	{
		int index = _handleToHeapIndex[handle];
		float old = _heap[index].Key;
		_heap[index].Key = priority;
		if (priority < old)
			SiftUp(index);
		else
			SiftDown(index);
	}

	public bool TryChangeElementPriority(int handle, float priority)
	{
		if (!IsQueued(handle))
			return false;
		ChangeElementPriorityUnchecked(handle, priority);
		return true;
	}

	public void RemoveElement(int handle)
	{
		RemoveAt(_handleToHeapIndex[handle]);
	}

	public bool TryRemoveElement(int handle)
	{
		if (!IsQueued(handle))
			return false;
		RemoveElement(handle);
		return true;
	}

	public bool TryGetElementData(int handle, out float priority, out T data)
	{
		if (!IsQueued(handle))
		{
			priority = 0f;
			data = default(T);
			return false;
		}
		priority = _heap[_handleToHeapIndex[handle]].Key;
		data = _data[handle];
		return true;
	}

	void RemoveAt(int index)
	{
		int handle = _heap[index].HandleIndex;
		_data[handle] = default(T);
		_handleToHeapIndex[handle] = -2 - _freeHandleListHead;
		_freeHandleListHead = handle;

		_count--;
		if (index == _count)
			return;
		_heap[index] = _heap[_count];
		_handleToHeapIndex[_heap[index].HandleIndex] = index;
		if (index > 0 && _heap[index].Key < _heap[(index - 1) / 2].Key)
			SiftUp(index);
		else
			SiftDown(index);
	}

	void SiftUp(int index)
	{
		var entry = _heap[index];
		while (index > 0)
		{
			int parent = (index - 1) / 2;
			if (_heap[parent].Key <= entry.Key)
				break;
			Place(index, _heap[parent]);
			index = parent;
		}
		Place(index, entry);
	}

	void SiftDown(int index)
	{
		var entry = _heap[index];
		while (true)
		{
			int child = index * 2 + 1;
			if (child >= _count)
				break;
			if (child + 1 < _count && _heap[child + 1].Key < _heap[child].Key)
				child++;
			if (entry.Key <= _heap[child].Key)
				break;
			Place(index, _heap[child]);
			index = child;
		}
		Place(index, entry);
	}

	void Place(int index, FloatPriorityQueueCommon.HeapEntry entry)
	{
		_heap[index] = entry;
		_handleToHeapIndex[entry.HandleIndex] = index;
	}
}
