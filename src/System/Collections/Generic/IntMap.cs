/*
 * Maps int keys to values with separate chaining. Each bucket holds the index of the first entry
 * in its chain, and entries link onward through _next. Index 0 means none, so entry slot 0 is
 * never used. Removed slots form a free list stored as complemented indices, which makes them
 * negative so that Next skips them while scanning in slot order. Lookups return entry indices that
 * callers can use with Entries, and Resize keeps each entry at its index.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;

namespace System.Collections.Generic
{
[DebuggerDisplay("Count={Count}")]
public class IntMap<TValue>
{
	/// <summary>
	/// Slots 1 to _freeIndex - 1 have been handed out, whether live or freed.
	/// </summary>
	private Entry[] _entries;
	private int[] _buckets;
	private int _freeIndex;
	/// <summary>
	/// Head of the freed-slot list, with 0 meaning empty; _freeCount is its length.
	/// </summary>
	private int _freeList;
	private int _freeCount;

	[DebuggerDisplay("{Value.ToString()}", Name = "{Key}")]
	public struct Entry
	{
		/// <summary>
		/// For a live entry this is the next index in the chain, or 0 at the end; for a freed one
		/// it is the complement of the next free slot, so ~0 gives -1 and even the last free slot
		/// reads negative.
		/// </summary>
		public int _next;           
		public int _key;
		public TValue Value;       
		public int Key { get { return _key; } }
	}

    public IntMap() : this(0)
    {
    }

	/// <summary>
	/// Capacity is rounded by HashHelpers.GetPrime. With capacity 0 the map shares the static
	/// one-slot arrays: lookups hit bucket 0 and find 0, and the first insert sees _freeIndex 1
	/// reach length 1 and resizes before writing.
	/// </summary>
	public IntMap(int capacity)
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
	/// After three inserts and one removal, _freeIndex is 4 and _freeCount is 1, so Count is 2
	/// while Capacity is 3, since Capacity counts every slot ever handed out.
	/// </summary>
	public int Count { get { return _freeIndex - _freeCount - 1; } }
	public int Capacity { get { return _freeIndex - 1; } }

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public Entry[] Entries { get { return _entries; } }

	public int Find(int key)
	{
		// Masking the sign bit keeps the modulo non-negative, so key -5 becomes 2147483643; the
		// method returns 0 when the key is absent.
		int i = _buckets[(key & int.MaxValue) % _buckets.Length];
		while (i > 0)
		{
			if (_entries[i]._key == key) return i;
			i = _entries[i]._next;
		}
		return 0;
	}

	/// <summary>
	/// A new entry's Value is default because fresh slots come from a new array, freed slots are
	/// reset by EraseEntry, and Clear zeroes used slots.
	/// </summary>
	public int FindOrCreateDefault(int key)
	{
		int found = _buckets[(key & int.MaxValue) % _buckets.Length];
		while (found > 0)
		{
			if (_entries[found]._key == key) return found;
			found = _entries[found]._next;
		}

		// Otherwise create it
		return CreateKeyEntry(key);
	}

	/// <summary>
	/// Returns the complement of a newly created index: new slot 5 comes back as -6. A negative
	/// result therefore means the key was added, and ~result recovers the index.
	/// </summary>
	public int FindOrCreateDefaultBitFlipNew(int key)
	{
		int found = _buckets[(key & int.MaxValue) % _buckets.Length];
		while (found > 0)
		{
			if (_entries[found]._key == key) return found;
			found = _entries[found]._next;
		}

		// Otherwise create it
		return ~ CreateKeyEntry(key);
	}

	public bool ContainsKey(int key)
	{
		return Find(key) > 0;
	}

	public bool TryGetValue(int key, out TValue value)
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
    /// Scans slots from entry + 1 and returns 0 past the last one, so the cost grows with Capacity
    /// rather than Count, and the order differs from insertion order once freed slots are reused.
    /// </summary>
    public int Next(int entry)
    {
        entry += 1;
         
        for(; entry < _freeIndex; ++entry)
        {
            if(_entries[entry]._next >= 0)
                return entry;
        }
        
		return 0;
    }
    
    /// <summary>
    /// Returns true when the key was added and false when an existing value was overwritten.
    /// </summary>
    public bool Set(int key, TValue value)
    {
        int bucket = _buckets[(key & int.MaxValue) % _buckets.Length];
        
        while(bucket > 0)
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
    
    public TValue this[int key]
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

	public bool Remove(int key)
	{
		if (_buckets != null)
		{
			int bucket = (key & int.MaxValue) % _buckets.Length;
			// last trails one step behind so that EraseEntry can unlink an entry in the middle of
			// a chain.
			int last = 0;
			int entry = _buckets[bucket];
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
	/// Recomputes the bucket from the stored key and walks that chain to find this exact index and
	/// its predecessor. It then erases the entry and returns the next live index, or 0. An index
	/// that is not in its chain, such as a freed one whose key was reset to 0, ends in the
	/// exception.
	/// </summary>
	public int RemoveEntryAndNext(int entry)
	{
		int bucket = (_entries[entry]._key & int.MaxValue) % _buckets.Length;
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

	public void OptimizeForLookup()
	{
	}

	private void EraseEntry(int bucket, int last, int entry)
	{
		if (last == 0) _buckets[bucket] = _entries[entry]._next;
		else _entries[last]._next = _entries[entry]._next;

		// Value and key are reset so a reused slot starts at default and keeps no stale reference.
		_entries[entry]._next = ~_freeList;
		_entries[entry].Value = default(TValue);
		_entries[entry]._key = 0;

		_freeList = entry;
		++_freeCount;
	}

	public void Clear()
	{
		// When nothing was ever added, the arrays may be the shared static ones, and this test
		// avoids writing to them; array sizes are kept.
		if (_freeIndex > 1)
		{
			Array.Clear(_buckets, 0, _buckets.Length);
			Array.Clear(_entries, 1, _freeIndex - 1);
			_freeList = 0;
			_freeCount = 0;
			_freeIndex = 1;
		}
	}

	private int CreateKeyEntry(int key)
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
			// Resize is reached only here, with the free list empty.
			if (_freeIndex >= _entries.Length) Resize();
			entry = _freeIndex;
			_freeIndex++;
		}
		// The bucket is computed after any Resize because the modulo must use the new length;
		// there is no duplicate check, since every caller searches first.
		int bucket = (key & int.MaxValue) % _buckets.Length;
		_entries[entry]._next = _buckets[bucket];
		_entries[entry]._key = key;
		_buckets[bucket] = entry;

		return entry;
	}

	public Enumerator GetEnumerator()
	{
		return new Enumerator(this);
	}

	/// <summary>
	/// Starts before the first entry, at index 0; Value writes straight into the map's current
	/// entry array.
	/// </summary>
	public struct Enumerator
	{
		IntMap<TValue> _map;
		int _current;

		public Enumerator(IntMap<TValue> map)
		{
			_map = map;
			_current = 0;
		}

		public KeyValuePair<int, TValue> Current
		{
			get { return new KeyValuePair<int, TValue>(Key, Value); }
		}

		public int Key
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
	/// Sits on the first live entry once built and is checked with IsValid; RemoveAndNext lets
	/// entries be removed while walking.
	/// </summary>
	public struct Iterator
	{
		IntMap<TValue> _map;
		int _current;
        
        public Iterator(IntMap<TValue> map)
		{
			_map = map;
			_current = _map.First();
		}

		public int Key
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

    public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int, TValue>> EnumerateEntries()
    {
        var it = GetEnumerator();
        
        while(it.MoveNext())
        {
            var kv = it.Current;
            
            yield return new System.Collections.Generic.KeyValuePair<int, TValue>(kv.Key, kv.Value);
        }
    }
    
    public System.Collections.Generic.IEnumerable<TValue> EnumerateValues()
    {
        var it = GetEnumerator();
        
        while(it.MoveNext())
        {
            var kv = it.Current;
            
            yield return kv.Value;
        }
    }
    
    public System.Collections.Generic.IEnumerable<int> EnumerateKeys()
    {
        var it = GetEnumerator();
        
        while(it.MoveNext())
        {
            var kv = it.Current;
            
            yield return kv.Key;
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
		// The first growth from the shared arrays goes to GetPrime(100); later ones go to
		// GetPrime(2 * _freeIndex).
		int newSize = (_buckets != kEmptyBucketArray) ? HashHelpers.GetPrime(2 * _freeIndex) : HashHelpers.GetPrime(100);

		int[] newBuckets = new int[newSize];
		Entry[] newEntries = new Entry[newSize];

		// Entries are copied to the same indices, so indices held by callers stay valid; with no
		// freed slots, every slot from 1 to _freeIndex - 1 is live and is relinked.
		Array.Copy(_entries, 0, newEntries, 0, _freeIndex);
		for (int i = 1; i < _freeIndex; i++)
		{
			int bucket = (newEntries[i]._key & int.MaxValue) % newSize;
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
