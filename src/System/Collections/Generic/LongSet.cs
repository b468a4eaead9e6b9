/*
 * Stores a set of distinct long values in a chained hash table whose chains are threaded through
 * one entry array by index. Slot 0 of that array is never used, so index 0 marks both an empty
 * bucket and the end of a chain. Removed slots go onto a free list and are reused by later adds
 * before the array grows. Enumeration walks the entry array in index order and skips free slots,
 * so Iterator.RemoveAndNext can erase the current value and carry on from the following slot.
 */
using System;
using System.Diagnostics;

namespace System.Collections.Generic {
	[DebuggerDisplay("Count={Count}")]
	public class LongSet
	{
		[DebuggerDisplay("{Value}")]
		public struct Entry
		{
			/// <summary>
			/// While live, _next is the next entry in the bucket chain (0 ends it); once freed it
			/// holds the complement of the next free index, which is always negative and is how
			/// Next tells free slots apart.
			/// </summary>
			internal int _next;
			internal long _value;

			public long Value
			{
				get { return _value; }
			}

		}

		public LongSet() : this(0)
		{
		}

		public LongSet(int capacity)
		{
			if (capacity < 0)
				throw new ArgumentOutOfRangeException("Capacity");

			// Index 0 is reserved as the null marker, so allocation starts at 1.
			_freeIndex = 1;

			if (capacity > 0) {
				var size = HashHelpers.GetPrime(capacity);
				_buckets = new int[size];
				_entries = new Entry[size];
			}
			else {
				// With _freeIndex at 1, the first CreateEntry sees 1 >= 1 and calls Resize, so
				// these shared one-slot arrays are never written to.
				_buckets = kEmptyBucketArray;
				_entries = kEmptyEntriesArray;
			}
		}

		public int Count
		{
			// Slots handed out, minus freed slots, minus reserved slot 0; for example _freeIndex 5
			// with one freed slot gives 3.
			get { return (_freeIndex - _freeCount - 1); }
		}
		
		public int Capacity
		{
			get { return _freeIndex - 1; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public Entry[] Entries
		{
			get
			{
				return _entries;
			}
		}

		public bool Contains(long key)
		{
			// Masking off the sign bit keeps the modulo result a valid bucket index.
			var hash = Hash(key) & 0x7fffffff;

			var entry = _buckets[hash % _buckets.Length];

			while (entry > 0) {
				if (_entries[entry]._value == key) {
					return true;
				}
				entry = _entries[entry]._next;
			}

			return false;
		}

		static int Hash(long l)
		{
			// XOR folds the high and low 32 bits together, so values that differ only in the upper
			// half still land in different buckets.
			return (int)(l & 0xffffffff) ^ (int)(l >> 32 & 0xffffffff);
		}

		long[] Contents
		{
			get {
				var arr = new long[Count];
				int i = 0;
				for (int n = First(); n > 0; n = Next(n))
					arr[i++] = Entries[n].Value;
				return arr;
			}
		}

		public int First()
		{
			return Next(0);
		}

		public int Next(int entry)
		{
			// Returns the next live index after entry in array order, or 0 when none remain.
			for (entry = entry + 1 ; entry < _freeIndex; entry++) {
				if (_entries[entry]._next >= 0)
					return entry;
			}
			return 0;
		}

		public Enumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		public Iterator GetIterator()
		{
			return new Iterator(this);
		}

		public bool Add(long value)
		{
			var hash = Hash(value) & 0x7fffffff;

			var entry = _buckets[hash % _buckets.Length];

			while (entry > 0) {
				if (_entries[entry]._value == value) {
					_entries[entry]._value = value;
					return false;
				}
				entry = _entries[entry]._next;
			}

			var freeEntry = CreateEntry(value);
			_entries[freeEntry]._value = value;
			return true;
		}

		public bool Remove(long key)
		{
			if (_buckets != null) {
				var hash = Hash(key) & 0x7fffffff;
				var bucket = hash % _buckets.Length;
				var last = 0;
				var entry = _buckets[bucket];

				while (entry > 0) {
					if (_entries[entry]._value == key) {
						EraseEntry(bucket, last, entry);
						return true;
					}
					last = entry;
					entry = _entries[entry]._next;
				}
			}
			return false;
		}
 
		void EraseEntry(int bucket, int last, int entry)
		{
			if (last == 0) {
				_buckets[bucket] = _entries[entry]._next;
			}
			else {
				_entries[last]._next = _entries[entry]._next;
			}

			// Pushes the slot onto the free list; storing the complement makes _next negative so
			// enumeration skips it.
			_entries[entry]._next = ~_freeList;
			_freeList = entry;
			++_freeCount;
		}

		public int RemoveEntryAndNext(int entry)
		{
			var hash = Hash(_entries[entry].Value) & 0x7fffffff;
			var bucket = hash % _buckets.Length;
			var bucketEntry = _buckets[bucket];
			var last = 0;

			while (bucketEntry > 0) {
				if (bucketEntry == entry) {
					EraseEntry(bucket, last, bucketEntry);
					// Scanning onward from the erased index continues enumeration at the following
					// live slot.
					return Next(entry);
				}
				last = bucketEntry;
				last = bucketEntry;
				bucketEntry = _entries[bucketEntry]._next;
			}
			// ERROR!!!! entry not found.
			throw new Exception("Removing Invalid Entry Index");
		}


		public void Clear()
		{
			// When _freeIndex is 1 nothing was allocated, which also leaves the shared empty
			// arrays untouched.
			if (_freeIndex > 1) {
				Array.Clear(_buckets, 0, _buckets.Length);
				Array.Clear(_entries, 1, _freeIndex - 1);
				_freeList = 0;
				_freeCount = 0;
				_freeIndex = 1;
			}
		}

		int CreateEntry(long key)
		{
			int entry;

			if (_freeCount > 0) {
				entry = _freeList;
				_freeList = ~_entries[entry]._next;
				--_freeCount;
			}
			else {
				if (_freeIndex >= _entries.Length) {
					Resize();
				}
				entry = _freeIndex;
				++_freeIndex;
			}

			var hash = (Hash(key) & 0x7fffffff);

			var bucket = hash % _buckets.Length;

			_entries[entry]._next = _buckets[bucket];
			_entries[entry]._value = key;
			_buckets[bucket] = entry;

			return entry;
		}

		void Resize()
		{
			var size = _buckets != kEmptyBucketArray ? HashHelpers.GetPrime(_freeIndex * 2) : HashHelpers.GetPrime(100);

			var buckets = new int[size];
			var entries = new Entry[size];

			// Resize is reached only when no slots are free, so every index from 1 below
			// _freeIndex is live and can be relinked without checking for freed entries.
			Array.Copy(_entries, 0, entries, 0, _freeIndex);

			// rehash the table
			for (var i = 1; i < _freeIndex; i++) {
                int h =  (Hash(entries[i]._value) & 0x7fffffff) % size;
				entries[i]._next = buckets[h];
				buckets[h] = i;
			}
			// swap in the new buffers
			_buckets = buckets;
			_entries = entries;
		}

		public struct Enumerator
		{
			private LongSet _set;
			private int _current;

			public Enumerator(LongSet set)
			{
				_set = set;
				// Starting at reserved slot 0 lets the first MoveNext land on the first live
				// entry.
				_current = 0;
			}

			public long Current
			{
				get { return _set._entries[_current].Value; }
			}

			public bool MoveNext()
			{
				return (_current = _set.Next(_current)) != 0;
			}
		}

		public struct Iterator
		{
			private LongSet _set;
			private int _current;

			public Iterator(LongSet set)
			{
				_set = set;
				_current = _set.First();
			}

			public long Current
			{
				get {return _set._entries[_current].Value;}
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

		static int[] kEmptyBucketArray = new int[1];
		static Entry[] kEmptyEntriesArray = new Entry[1];
		int[] _buckets;
		Entry[] _entries;
		int _freeIndex;
		int _freeList;
		int _freeCount;
	}
}
