/*
 * Maps 64-bit keys to values. Hash folds each key to 32 bits, which is masked non-negative and
 * reduced modulo the bucket count, and each bucket holds the index of the first entry in a chain
 * linked through _next. Index 0 means none, so entry slot 0 is unused. Removed slots form a free
 * list of complemented indices, which Next skips while scanning in slot order and CreateKeyEntry
 * reuses first. Resize copies entries in place, so returned indices stay valid.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;


namespace System.Collections.Generic
{
[DebuggerDisplay("Count = {Count}")]
public class LongMap<TValue>
{
	private Entry[] _entries;
	private int[] _buckets;
	private int _freeIndex;
	private int _freeList;
	private int _freeCount;

	[DebuggerDisplay("{Value}", Name = "{Key}")]
	public struct Entry
	{
		/// <summary>
		/// For a live entry this is the next index in the chain, or 0 at the end; for a freed entry
		/// it is the complement of the next free slot, which always reads negative.
		/// </summary>
		public int _next;
		public long _key;
		public TValue Value;

		public long Key { get { return _key; } }
	}

	public LongMap() : this(0)
    {
    }

	/// <summary>
	/// With capacity 0 the map shares the static one-slot arrays, and the first insert resizes away
	/// from them before writing.
	/// </summary>
	public LongMap(int capacity)
	{
		if (capacity < 0) throw new ArgumentOutOfRangeException("Capacity");

		_freeIndex = 1;
		if (capacity > 0)
		{
			int size = HashHelpers.GetPrime(capacity);
			_buckets = new int[size];
			_entries = new Entry[size];
		}
		else
		{
			_buckets = kEmptyBucketArray;
			_entries = kEmptyEntriesArray;
		}
	}

	/// <summary>
	/// XORs the low and high 32-bit halves, so 0x0000000100000002 gives 1 ^ 2 = 3. The shift is
	/// arithmetic, so -1 has both halves equal to 0xFFFFFFFF and hashes to 0, the same bucket as
	/// key 0.
	/// </summary>
	private static int Hash(long l)
	{
		return (int)((l & 0xffffffffL) ^ (l >> 32 & 0xffffffffL));
	}

	/// <summary>
	/// After three inserts and one removal, Count is 4 - 1 - 1 = 2 while Capacity is 3.
	/// </summary>
	public int Count { get { return _freeIndex - _freeCount - 1; } }
	public int Capacity { get { return _freeIndex - 1; } }

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public Entry[] Entries { get { return _entries; } }

	public int Find(long key)
	{
		// Returns 0 when the key is absent, otherwise the entry index.
		int i = _buckets[(LongMap<TValue>.Hash(key) & int.MaxValue) % _buckets.Length];
		while (i > 0)
		{
			if (_entries[i]._key == key) return i;
			i = _entries[i]._next;
		}
		return 0;
	}

	public int FindOrCreateDefault(long key)
	{
		int i = _buckets[(LongMap<TValue>.Hash(key) & int.MaxValue) % _buckets.Length];
		while (i > 0)
		{
			if (_entries[i]._key == key) return i;
			i = _entries[i]._next;
		}
        
		return CreateKeyEntry(key);
	}

    /// <summary>
    /// A newly created entry comes back complemented, so new slot 5 returns -6; a negative result
    /// means the key was added, and ~result gives the index.
    /// </summary>
    public int FindOrCreateDefaultBitFlipNew(long key)
	{
		int i = _buckets[(LongMap<TValue>.Hash(key) & int.MaxValue) % _buckets.Length];
		while (i > 0)
		{
			if (_entries[i]._key == key) return i;
			i = _entries[i]._next;
		}

		return ~CreateKeyEntry(key);
	}

	public bool ContainsKey(long key)
	{
		return Find(key) > 0;
	}

	public bool TryGetValue(long key, out TValue value)
	{
		int entry = Find(key);
		if (entry > 0)
		{
			value = _entries[entry].Value;
			return true;
		}
		value = default(TValue);
		return false;
	}

	public int First()
	{
		return Next(0);
	}

	/// <summary>
	/// Scans slots from entry + 1, skipping negative _next values, and returns 0 at the end, so the
	/// cost follows Capacity rather than Count.
	/// </summary>
	public int Next(int entry)
	{
		entry += 1;

		for (; entry < _freeIndex; ++entry)
		{
			if (_entries[entry]._next >= 0)
				return entry;
		}

		return 0;
	}

	/// <summary>
	/// Returns true when the key was added and false when an existing value was replaced.
	/// </summary>
	public bool Set(long key, TValue value)
	{
		int bucket = _buckets[(LongMap<TValue>.Hash(key) & int.MaxValue) % _buckets.Length];

		while (bucket > 0)
		{
			if (_entries[bucket]._key == key)
			{
				_entries[bucket].Value = value;
				return false;
			}

			bucket = _entries[bucket]._next;
		}

		int newEntry = CreateKeyEntry(key);

		_entries[newEntry].Value = value;

		return true;
	}

    public TValue this[long key]
    {
        get
        {
            int entry = Find(key);
            
            if (entry > 0)
            {
                return _entries[entry].Value;
            }
            
			throw new System.Exception("Key " + key + " not found exception.");
        }
        
        set
        {
            Set(key, value);
        }
    }

	public bool Remove(long key)
	{
		if (_buckets != null)
		{
            int bucket = (LongMap<TValue>.Hash(key) & int.MaxValue) % _buckets.Length;
			int entry = _buckets[bucket];
			int last = 0;
			while (entry > 0) 
			{
				if (_entries[entry]._key == key) 
				{
					EraseEntry(bucket, last, entry);
					return true;
				}
				last = entry;
				entry = _entries[entry]._next;
			}
		}
		return false;
	}

	/// <summary>
	/// Rehashes the stored key to find the chain, locates this exact index and its predecessor,
	/// then erases the entry and returns the next live index; an index not in its chain, such as an
	/// already freed one, throws.
	/// </summary>
	public int RemoveEntryAndNext(int entry)
	{
        int bucket = (LongMap<TValue>.Hash(_entries[entry]._key) & int.MaxValue) % _buckets.Length;
		int cur = _buckets[bucket];
		int last = 0;
		while (cur > 0) 
		{
			if (cur == entry) 
			{
				EraseEntry(bucket, last, cur);
				return Next(entry);
			}
			last = cur;
			last = cur;
			cur = _entries[cur]._next;
		}
		throw new Exception("Removing Invalid Entry Index");
	}

	private void EraseEntry(int bucket, int last, int entry)
	{
		if (last == 0) _buckets[bucket] = _entries[entry]._next;
		else _entries[last]._next = _entries[entry]._next;

		// Value and key are reset so a reused slot starts at default with no stale reference.
		_entries[entry]._next = ~_freeList;
		_entries[entry].Value = default(TValue);
		_entries[entry]._key = 0;

		_freeList = entry;
		++_freeCount;
	}

	public void Clear()
	{
		// Skips the shared empty arrays; otherwise it keeps array sizes and zeroes only the used
		// slots.
		if (_freeIndex > 1)
		{
			Array.Clear(_buckets, 0, _buckets.Length);
			Array.Clear(_entries, 1, _freeIndex - 1);
			_freeList = 0;
			_freeCount = 0;
			_freeIndex = 1;
		}
	}

	private int CreateKeyEntry(long key)
	{
		int entry;
		if (_freeCount > 0)
		{
			entry = _freeList;
			_freeList = ~_entries[entry]._next;
			_freeCount--;
		}
		else
		{
			// Resize happens only here, when the free list is empty; the bucket below is computed
			// afterwards because it depends on the new length.
			if (_freeIndex >= _entries.Length) Resize();
			entry = _freeIndex;
			_freeIndex++;
		}
		int bucket = (LongMap<TValue>.Hash(key) & int.MaxValue) % _buckets.Length;
		_entries[entry]._next = _buckets[bucket];
		_entries[entry]._key = key;
		_buckets[bucket] = entry;
		return entry;
	}

	public Enumerator GetEnumerator()
	{
		return new Enumerator(this);
	}

	public struct Enumerator
	{
		LongMap<TValue> _map;
		int _current;

		public Enumerator(LongMap<TValue> map)
		{
			_map = map;
			_current = 0;
		}

		public KeyValuePair<long, TValue> Current
		{
			get { return new KeyValuePair<long, TValue>(Key, Value); }
		}

		public long Key
		{
			get { return _map._entries[_current].Key; }
		}

		public TValue Value
		{
			get { return _map._entries[_current].Value; }
			set { _map._entries[_current].Value = value; }
		}

		public bool MoveNext()
		{
			return (_current = _map.Next(_current)) != 0;
		}
	}

	public Iterator GetIterator()
	{
		return new Iterator(this);
	}

	/// <summary>
	/// Placed on the first live entry when built; RemoveAndNext erases the current entry and moves
	/// to the next, so removal during a walk is supported.
	/// </summary>
	public struct Iterator
	{
		LongMap<TValue> _map;
		int _current;
        
        public Iterator(LongMap<TValue> map)
		{
			_map = map;
			_current = _map.First();
		}

		public long Key
		{
			get { return _map._entries[_current].Key; }
		}

		public TValue Value
		{
			get { return _map._entries[_current].Value; }
			set { _map._entries[_current].Value = value; }
		}
        
        public void Next()
        {
            _current = _map.Next(_current);
        }
        
        public void RemoveAndNext()
        {
            _current = _map.RemoveEntryAndNext(_current);
        }
        
        public bool IsValid
        {
            get { return _current > 0; }
        }
	}

    /// <summary>
    /// Shared by every empty map and never written, because the first insert resizes away from
    /// them.
    /// </summary>
    private static int[] kEmptyBucketArray = new int[1];
    private static Entry[] kEmptyEntriesArray = new Entry[1];

	private void Resize()
	{
        // Growth from the shared arrays goes to GetPrime(100); later growth goes to GetPrime(2 *
        // _freeIndex).
        int newSize = (_buckets != kEmptyBucketArray) ? HashHelpers.GetPrime(2 * _freeIndex) : HashHelpers.GetPrime(100);

		int[] newBuckets = new int[newSize];
		Entry[] newEntries = new Entry[newSize];

		// Entries keep their indices, and since no freed slots exist at this point, every slot
		// from 1 to _freeIndex - 1 is live and is relinked.
		Array.Copy(_entries, 0, newEntries, 0, _freeIndex);
		for (int i = 1; i < _freeIndex; i++)
		{
            int bucket = (LongMap<TValue>.Hash(newEntries[i]._key) & int.MaxValue) % newSize;
			newEntries[i]._next = newBuckets[bucket];
			newBuckets[bucket] = i;
		}

		_buckets = newBuckets;
		_entries = newEntries;
	}

	private Entry[] Contents
	{
		get
		{
			Entry[] tmp = new Entry[Count];
			int offset = 0;
			for (int entry = First(); entry > 0; entry = Next(entry))
			{
				tmp[offset++] = Entries[entry];
			}
			return tmp;
		}
	}
}
}
