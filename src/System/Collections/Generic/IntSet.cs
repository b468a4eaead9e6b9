/*
 * Stores a set of ints with separate chaining. Bucket heads point into an entry array, and entries
 * chain through _next, with index 0 meaning none and slot 0 unused. Removed slots form a free list
 * held as complemented indices in _next, which marks them dead for Next and lets CreateEntry reuse
 * them first. Contains walks one chain, while First, Next, Enumerator and Iterator scan slots in
 * order; Iterator can also remove as it goes.
 */
using System;
using System.Diagnostics;

namespace System.Collections.Generic
{
    [DebuggerDisplay("Count={Count}")]
    public class IntSet
    {
        private Entry[] _entries;
        private int[] _buckets;
        private int _freeIndex;
        private int _freeList;
        private int _freeCount;
        
	    [DebuggerDisplay("{Value}")]
	    public struct Entry
	    {
		    /// <summary>
		    /// Holds the chain link for a live entry, with 0 ending the chain, or the complement of
		    /// the next free slot for a freed one, so freed entries always read negative.
		    /// </summary>
		    internal int _next;
		    internal int _value;
		    public int Value { get { return _value; } }
	    }

        public IntSet() : this(0)
        {
        }

	    /// <summary>
	    /// With capacity 0 the set shares static one-slot arrays: lookups read them as empty, and
	    /// the first Add resizes away from them before writing.
	    /// </summary>
	    public IntSet(int capacity)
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
	    /// Count subtracts freed slots from those handed out; Capacity counts both.
	    /// </summary>
	    public int Count { get { return _freeIndex - _freeCount - 1; } }
	    public int Capacity { get { return _freeIndex - 1; } }

	    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
	    public Entry[] Entries { get { return _entries; } }

	    public bool Contains(int key)
	    {
		    // Masking the sign bit keeps the bucket index non-negative for negative values.
		    int entry = _buckets[(key & int.MaxValue) % _buckets.Length];
		    while (entry > 0)
		    {
			    if (_entries[entry]._value == key) return true;
			    entry = _entries[entry]._next;
		    }
		    return false;
	    }

	    public int First()
	    {
		    return Next(0);
	    }

	    /// <summary>
	    /// Linear scan from entry + 1 that skips slots with a negative _next and returns 0 past the
	    /// last slot.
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

	    public Enumerator GetEnumerator()
	    {
		    return new Enumerator(this);
	    }

	    public struct Enumerator
	    {
		    IntSet _set;
		    int _current;

		    public Enumerator(IntSet set)
		    {
			    _set = set;
			    _current = 0;
		    }

		    public int Current
		    {
			    get { return _set._entries[_current].Value; }
		    }

		    public bool MoveNext()
		    {
			    return (_current = _set.Next(_current)) != 0;
		    }
	    }

	    public Iterator GetIterator()
	    {
		    return new Iterator(this);
	    }

	    /// <summary>
	    /// Starts on the first live slot; RemoveAndNext erases the current slot and moves to the
	    /// following one.
	    /// </summary>
	    public struct Iterator
	    {
		    IntSet _set;
		    int _current;
            
            public Iterator(IntSet set)
		    {
			    _set = set;
			    _current = _set.First();
		    }

		    public int Current
		    {
			    get { return _set._entries[_current].Value; }
		    }
            
            public void Next()
            {
                _current = _set.Next(_current);
            }
            
            public void RemoveAndNext()
            {
                _current = _set.RemoveEntryAndNext(_current);
            }
            
            public bool IsValid
            {
                get { return _current > 0; }
            }
	    }

	    /// <summary>
	    /// If the value is already present, nothing visible changes and the method returns false;
	    /// otherwise it links a new entry and returns true.
	    /// </summary>
	    public bool Add(int value)
	    {
		    int bucket = _buckets[(value & int.MaxValue) % _buckets.Length];
		    while (bucket > 0)
		    {
			    if (_entries[bucket]._value == value)
			    {
				    _entries[bucket]._value = value;
				    return false;
			    }
			    bucket = _entries[bucket]._next;
		    }
		    int newEntry = CreateEntry(value);
		    _entries[newEntry]._value = value;
		    return true;
	    }

	    public bool Remove(int key)
	    {
		    if (_buckets != null)
		    {
			    int bucket = (key & int.MaxValue) % _buckets.Length;
			    int last = 0;
			    int entry = _buckets[bucket];
			    while (entry > 0)
			    {
				    if (_entries[entry]._value == key)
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
	    /// _value is left as it was until CreateEntry overwrites it on reuse; Contains never
	    /// reaches a freed slot because it only walks chains.
	    /// </summary>
	    private void EraseEntry(int bucket, int last, int entry)
	    {
		    if (last == 0) _buckets[bucket] = _entries[entry]._next;
		    else _entries[last]._next = _entries[entry]._next;

		    _entries[entry]._next = ~_freeList;

		    _freeList = entry;
		    ++_freeCount;
	    }

	    /// <summary>
	    /// Locates the chain from the stored value, finds this index and its predecessor, then
	    /// erases the entry and returns the next live index; an index that is not in its chain
	    /// throws.
	    /// </summary>
	    public int RemoveEntryAndNext(int entry)
	    {
            int bucket = (_entries[entry].Value & int.MaxValue) % _buckets.Length;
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

	    public void Clear()
	    {
		    // Skips the shared empty arrays; otherwise it keeps array sizes and zeroes only the
		    // used slots.
		    if (_freeIndex > 1)
		    {
			    Array.Clear(_buckets, 0, _buckets.Length);
			    Array.Clear(_entries, 1, _freeIndex - 1);
			    _freeList = 0;
			    _freeCount = 0;
			    _freeIndex = 1;
		    }
	    }

	    /// <summary>
	    /// Pops a freed slot when one exists, otherwise takes _freeIndex and grows when full; the
	    /// bucket is computed after Resize because it depends on the new length.
	    /// </summary>
	    private int CreateEntry(int key)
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
			    if (_freeIndex >= _entries.Length) Resize();
			    entry = _freeIndex;
			    _freeIndex++;
		    }
		    int bucket = (key & int.MaxValue) % _buckets.Length;
		    _entries[entry]._next = _buckets[bucket];
		    _entries[entry]._value = key;
		    _buckets[bucket] = entry;

		    return entry;
	    }

	    private static int[] kEmptyBucketArray = new int[1];
	    private static Entry[] kEmptyEntriesArray = new Entry[1];

	    private void Resize()
	    {
		    int newSize = (_buckets != kEmptyBucketArray) ? HashHelpers.GetPrime(2 * _freeIndex) : HashHelpers.GetPrime(100);

		    int[] newBuckets = new int[newSize];
		    Entry[] newEntries = new Entry[newSize];

		    // Reached only with an empty free list, so every slot up to _freeIndex - 1 is live;
		    // slots keep their indices and are relinked into the new buckets.
		    Array.Copy(_entries, 0, newEntries, 0, _freeIndex);
		    for (int i = 1; i < _freeIndex; i++)
		    {
                int bucket = (newEntries[i]._value & int.MaxValue) % newSize;
			    newEntries[i]._next = newBuckets[bucket];
			    newBuckets[bucket] = i;
		    }

		    _buckets = newBuckets;
		    _entries = newEntries;
	    }

	    private int[] Contents
	    {
		    get
		    {
			    // Returns the live values in slot order; the array is sized by Count, which
			    // matches how many slots Next visits.
			    int[] tmp = new int[Count];
			    int offset = 0;
			    for (int entry = First(); entry > 0; entry = Next(entry))
			    {
				    tmp[offset++] = Entries[entry].Value;
			    }
			    return tmp;
		    }
	    }
    }
}
