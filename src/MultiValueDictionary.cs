using System;
using System.Collections.Generic;

// implements a hash table with 1-to-n mapping instead of a 1-to-1 mapping.
// this implementation is a hybrid of an open hash table and a traditional hash table.
// implements a custom allocator and cuts a number of memory allocations to a constant number.
// allows removal of values while iterating and preserves iterators that remain valid
// even through removals
// implements value iterators that don't require extraneous memory allocations and are 
// a simple traversal of a list within the table itself rather than an array based iterator
// also allows removal of the value you're currently iterating by providing a remove
// and move next function when iterating.
public class MultiValueDictionary<K, V>
{
	EqualityComparer<K> keyCompare_;
	EqualityComparer<V> valueCompare_;

	/// <summary>
	/// All values sit in one singly linked list that starts at dummy node 0. Each bucket's nodes
	/// are contiguous in that list, and within a bucket each key's nodes form a contiguous group.
	/// </summary>
	int[] buckets_;
	Node[] nodes_;

	/// <summary>
	/// Next never-used node; slot 0 is the dummy head, so this starts at 1.
	/// </summary>
	int freeValueIndex_;
	int valueCapacity_;
	/// <summary>
	/// Freed nodes are chained through next, with 0 as the end; node 0 is never freed.
	/// </summary>
	int freeValueListHead_;

	int nValues_;
	int nUniqueKeys_;
	int nBuckets_;

	float maxLoad_;
	bool bGrowBucketsOnNextAdd_;

	const int kNodeNullptr = 0; // normal node index of 0 implies nullptr link (no next/prev nodes) 
	const int kEmptyBucketPrev = -1; // assigned for all buckets that are not headnodes for their own bucket.

	public MultiValueDictionary(EqualityComparer<K> keyCompare, EqualityComparer<V> valueCompare)
	{
		keyCompare_ = keyCompare;
		valueCompare_ = valueCompare;
		SetEmptyState();
		// At 1.0, buckets grow once unique keys would outnumber buckets.
		MaxLoadFactor = 1.0f;
		bGrowBucketsOnNextAdd_ = true; // will trigger buffer allocation on first add
	}

	public MultiValueDictionary() : this(EqualityComparer<K>.Default, EqualityComparer<V>.Default)
	{
	}

	public MultiValueDictionary(int capacity) : this()
	{
		Reserve(capacity);
	}
	
	public MultiValueDictionary(MultiValueDictionary<K,V> other)
	{
		// Node is a struct, so the copied arrays duplicate the list structure, while
		// reference-type keys and values are shared with other.
		keyCompare_ = other.keyCompare_;
		valueCompare_ = other.valueCompare_;
		MaxLoadFactor = other.MaxLoadFactor;
		bGrowBucketsOnNextAdd_ = other.bGrowBucketsOnNextAdd_;
		nValues_ = other.nValues_;
		nBuckets_ = other.nBuckets_;
		valueCapacity_ = other.valueCapacity_;
		nUniqueKeys_ = other.nUniqueKeys_;
		freeValueIndex_ = other.freeValueIndex_;
		freeValueListHead_ = other.freeValueListHead_;

		// generate copies of all internal buffers
		if(other.nodes_ != null)
		{
			nodes_ = new Node[other.nodes_.Length];
			Array.Copy(other.nodes_, nodes_, nodes_.Length);
		}

		if(other.buckets_ != null)
		{
			buckets_ = new int[other.buckets_.Length];
			Array.Copy(other.buckets_, buckets_, buckets_.Length);
		}
	}

	public MultiValueDictionary(IEnumerable<KeyValuePair<K,V>> other) : this()
	{
		// Pairs are added as they come, so repeated pairs become repeated values.
		foreach(KeyValuePair<K,V> pair in other)
			Add(pair.Key, pair.Value);
	}

	public void Add(K key, V value)
	{
		int freeNodeIndex;
		if(freeValueListHead_ != kNodeNullptr) // we have a node that was previously known as free to use
		{
			freeNodeIndex = freeValueListHead_;
			// A freed node's next holds the free-list link.
			freeValueListHead_ = nodes_[freeValueListHead_].next;
		}
		else // no free node already available, either add a node to existing capacity or grow resources.
		{
			if (freeValueIndex_ >= valueCapacity_)
				GrowValueBuffer();

			freeNodeIndex = freeValueIndex_++;
		}

		++nValues_;

		// grow bucket buffer if a previous insertion signified that we exceeded our allowed load factor.
		// delaying this from when the load factor is incremented on insert allows us to never pay
		// the penalty for reinserting all values in the table during a rehash until there's a good 
		// chance that there will be a lot of new nodes inserted as well. Since a rehash is the most
		// expensive part of the insertion algorithm, we want to try to minimize them.
		if (bGrowBucketsOnNextAdd_) 
		{
			GrowBucketBuffer(GetNextPowerOf2Min4(nBuckets_));
			bGrowBucketsOnNextAdd_ = false;
		}

		// Must come after any bucket growth, since the index depends on nBuckets_.
		uint hashCode = (uint)keyCompare_.GetHashCode(key);
		int bucketIndex = HashToBucketIndex(hashCode);
		// Inserts below go directly after the bucket's stored predecessor, which never changes it,
		// so the bucket entry needs no update.
		int firstOfThisBucket = GetBucketPrev(bucketIndex);
		nodes_[freeNodeIndex].hash = hashCode;
		nodes_[freeNodeIndex].key = key;
		nodes_[freeNodeIndex].value = value;

		if(firstOfThisBucket == kEmptyBucketPrev) // if bucket is empty, it's simple.
		{
			// we just insert this node and the list in this case is 
			// [BUCKET HEAD NODE] -> [PREV HEAD NODE] -> [AFTER NODES]
			InsertToEmptyBucket(bucketIndex, freeNodeIndex, freeNodeIndex);
			IncrementUniqueKeyCount();
		}
		else  // we need to find the proper group to insert this in
		{
			int bucketPrev = firstOfThisBucket;
			int bucketNext = nodes_[firstOfThisBucket].next;
			int groupPrev = firstOfThisBucket;
			int groupIt = bucketNext;
			while(true)
			{
				// The stored hash is compared first so Equals runs only on likely matches.
				if(nodes_[groupIt].hash == hashCode && keyCompare_.Equals(key, nodes_[groupIt].key)) // group found
				{
					if(nodes_[groupIt].GetTailNode() == groupIt) // is this node the only in this group?
					{
						// this is primarily to optimize the insertion algorithm
						// we try to avoid extra iterations of a group by just managing
						// a 2 node linked list as the 1 node or 2 node case.
						nodes_[freeNodeIndex].next = groupIt;
						// For example, group {7} plus new node 9 gives 9 -> 7, with 9 as head and
						// 7 as tail, and groupPrev now links to 9.
						nodes_[freeNodeIndex].DesignateAsHeadNode(groupIt);
						nodes_[groupIt].DesignateAsTailNode(freeNodeIndex);
						nodes_[groupPrev].next = freeNodeIndex;
					}
					else // more than 1 node, insert in the middle
					{
						// In a larger group the new node goes right after the head, so head and
						// tail keep their designations and the group is not walked.
						nodes_[freeNodeIndex].ClearNodeDesignation();
						nodes_[freeNodeIndex].next = nodes_[groupIt].next;
						nodes_[groupIt].next = freeNodeIndex;
					}
					return;
				}
				else // find next group
				{
					// Whole groups are skipped by jumping from head to tail.
					groupPrev = nodes_[groupIt].GetTailNode();
					groupIt = nodes_[groupPrev].next;
					int nextBucket = HashToBucketIndex(nodes_[groupIt].hash);
					// Reaching 0 or a node of another bucket means the key is not present.
					if(groupIt == kNodeNullptr || nextBucket != bucketIndex) 
						// no group found in this bucket, insert a new one at the start of the bucket.
					{
						// The new one-node group goes first in its bucket.
						nodes_[freeNodeIndex].next = bucketNext;
						nodes_[freeNodeIndex].DesignateAsHeadNode(freeNodeIndex);
						nodes_[bucketPrev].next = freeNodeIndex;
						IncrementUniqueKeyCount();
						return;
					}
				}
			}
		}
	}

	// remove all the values for a given key.
	int Erase(K key)
	{
		// Removes every value of key and returns how many; returns 0 when the key is absent.
		var iterator = FindGroupHead(key);
		int curr = iterator.Curr;
		int prev = iterator.Prev;
		if (curr == kNodeNullptr) // bad iterator? no key found?
			return 0;

		int numErased = 0;
		int tail = nodes_[curr].GetTailNode();
		int next = nodes_[tail].next;
		int bucketIndex = HashToBucketIndex(nodes_[curr].hash);
		// The whole group is unlinked at once, then its nodes are freed one by one.
		nodes_[prev].next = next;
		do
		{
			++numErased;
			// Read before AddToFreeList overwrites next.
			int afterCur = nodes_[curr].next;
			DestroyNodeData(curr);
			AddToFreeList(curr);
			
			// when we hit the tail, the node will be pointing 
			// beyond the tail, we don't check next nodes as they will be in the next bucket.
			// we can't go until we hit nullptr, as that might never happen.
			if (curr == tail) 
				break;
			curr = afterCur;
		}
		while (true);

		FixupBucketsAfterErase(bucketIndex, prev, next);
		DecrementUniqueKeyCount();
		nValues_ -= numErased;
		return numErased;
	}

	// remove and move next used during valueList iteration.
	int Erase(int prevNode, int erasedNode)
	{
		// Removes one node, given its list predecessor, and returns the following node so a walk
		// can continue.
		int next = nodes_[erasedNode].next;

		uint hash = nodes_[erasedNode].hash;
		int bucketIndex = HashToBucketIndex(hash);
		int tail = nodes_[erasedNode].GetTailNode();
		bool isOnlyNodeInGroup = erasedNode == tail;

		if (isOnlyNodeInGroup)
		{
			// special case, we don't have to reassign the head and tail nodes here
			// as this node is the onlyNode.
			DecrementUniqueKeyCount();
		}
		else
		{
			// if this node is the head node: we update it's counterpart
			// the tail node to have the newly promoted head node.
			if (nodes_[erasedNode].IsGroupHead())
			{
				// next is promoted to head, and the tail now refers to it.
				nodes_[tail].DesignateAsTailNode(next);
				nodes_[next].DesignateAsHeadNode(tail);
			}
			// tail nodes only change if it was the last one in its group.
			else
			{
				// if the next node doesn't have the same hash or it wasn't the last of its group,
				// the designated tail node is still valid, otherwise we need to update
				bool tailNodeStillValid = 
					next != kNodeNullptr && !nodes_[erasedNode].IsGroupTail();
				// The erased node was the tail, so prevNode becomes the new tail.
				if (!tailNodeStillValid)
				{
					// the head node is always tagged as being a bit
					// offset from the index it's at, so that we can easily
					// differentiate between head nodes and tail nodes.
					int head = nodes_[erasedNode].GetHeadNode();
					nodes_[prevNode].DesignateAsTailNode(head);
					nodes_[head].DesignateAsHeadNode(prevNode);
				}
			}
		}
		nodes_[prevNode].next = next;

		FixupBucketsAfterErase(bucketIndex, prevNode, next);

		DestroyNodeData(erasedNode);
		AddToFreeList(erasedNode);
		--nValues_;

		return next;
	}

	// Erase all values that match value for a given key
	// optionally erases only the first instance.
	int Erase(K key, V value, bool bAll)
	{
		// Removes values equal to value from key's group, either all of them or only the first.
		// Returns the number removed.
		var iterator = FindGroupHead(key);
		int curr = iterator.Curr;
		int prev = iterator.Prev;
		if (curr == kNodeNullptr) // bad iterator? no key found?
			return 0;

		int orgCurr = curr;
		int bucketIndex = HashToBucketIndex(nodes_[curr].hash);
		int tail = nodes_[curr].GetTailNode();
		int removed = 0;
		int firstNonRemovedPrev = 0;
		int firstNexOfRemovedGroup = 0;
		// tailPrev tracks the surviving head and newTail the surviving tail.
		int tailPrev = curr;
		int newTail = tail;
		bool bOtherValuesExist = false;
		while (true)
		{
			// Read before the node is freed, since AddToFreeList overwrites next.
			int next = nodes_[curr].next;
			bool nodeEqual = 
				valueCompare_.Equals(nodes_[curr].value, value);

			if (nodeEqual) // erase
			{
				++removed;
				DestroyNodeData(curr);
				AddToFreeList(curr);

				nodes_[prev].next = next;

				// record these for fixing buckets afterwards
				firstNonRemovedPrev = prev;
				firstNexOfRemovedGroup = next;

				// if we erased the tail or the head naming convention
				// shifts and we need a new head/tail
				if (tailPrev == curr)
					tailPrev = next;

				// tail nodes have to become the lastmost non-erased node
				if (newTail == curr)
					newTail = prev;

				if (!bAll)
					break;
				else
				{
					// try next if erasing all.
					// if we reach this point, we erased the tail
					// and we're erasing all
					if (curr == tail)
						break;
					else
						curr = next;
				}
			}
			else
			{
				// if prev iterator not matched, then some value was still found
				bOtherValuesExist = true; 
				if (curr == tail) // can't go further than the tail.
					break;

				prev = curr;
				curr = next;
			}
		}

		// handle appropriately if no values with the matching key exist anymore
		if (!bOtherValuesExist && curr == tail) // if no other values with key exists, key doesn't exist anymore
		{
			// Reached when every node matched and the walk ended on the tail.
			DecrementUniqueKeyCount();
		}
		else
		{
			// fixup the last non erased nodes head/tail values
			if (newTail != tail || tailPrev != orgCurr)
			{
				// When one node survives, newTail equals tailPrev. The head designation is written
				// last, so that node ends as a one-node head whose GetTailNode is itself.
				nodes_[newTail].DesignateAsTailNode(tailPrev);
				nodes_[tailPrev].DesignateAsHeadNode(newTail);
			}
		}
		nValues_ -= removed;

		// fixup the buckets if we erased any nodes
		if(removed > 0)
			FixupBucketsAfterErase(bucketIndex, firstNonRemovedPrev, firstNexOfRemovedGroup);
		return removed;
	}

	// used for erasing
	void AddToFreeList(int node)
	{
		nodes_[node].next = freeValueListHead_;
		freeValueListHead_ = node;
	}

	// Find returns false if the key isn't present, otherwise sets value to the first key 
	// encountered for the provided key.
	public bool Find(K key, out V value)
	{
		var iterator = FindGroupHead(key);
		// The value of the group's head node, or default(V) when the key is absent.
		value = iterator.Curr > 0 ? nodes_[iterator.Curr].value 
			: default(V);
		return iterator.Curr > 0;
	}

	/// <summary>
	/// Walks from curr up to, but excluding, last. The first MoveNext does not advance, so Current
	/// is the start node. default(Enumerator) has 0 for both and yields nothing.
	/// </summary>
	public struct Enumerator
	{
		MultiValueDictionary<K, V> dictionary_;
		int curr_;
		int last_;
		bool skipped_;

		public Enumerator(MultiValueDictionary<K,V> dictionary, int curr, int last)
		{
			dictionary_ = dictionary;
			curr_ = curr;
			last_ = last;
			skipped_ = false;
		}

		public KeyValuePair<K,V> Current
		{
			get 
			{
				return new KeyValuePair<K,V>(
					dictionary_.nodes_[curr_].key, dictionary_.nodes_[curr_].value); 
			}
		}
		
		public K CurrentKey { get { return dictionary_.nodes_[curr_].key; } }
		public V CurrentValue { get { return dictionary_.nodes_[curr_].value; } }

		public bool MoveNext()
		{
			// Stays on last, so further calls keep returning false.
			if (skipped_)
				curr_ = curr_ == last_ ? last_ : dictionary_.nodes_[curr_].next;
			else
				skipped_ = true;
			return curr_ != last_;
		}
	}

	public MultiValueDictionary<K,V>.Enumerator GetEnumerator()
	{
		// Covers the whole list from the dummy's successor to the 0 end. Count 0 gives an empty
		// range even when nodes_ is null.
		return new Enumerator(this, Count <= 0 ? 0 : nodes_[0].next, 0);
	}

	public MultiValueDictionary<K,V>.Enumerator FindAll(K key)
	{
		var iterator = FindGroupHead(key);
		if (iterator.Curr != kNodeNullptr)
		{
			//tail of this group and head of the next group
			int tail = nodes_[iterator.Curr].GetTailNode();
			// The node after the tail: the next group's head, or 0.
			int end = nodes_[tail].next;
			return new Enumerator(this, iterator.Curr, end);
		}
		return default(Enumerator);
	}

	public int CountValuesForKey(K key)
	{
		var iterator = FindGroupHead(key);
		if (iterator.Curr == kNodeNullptr)
			return 0;
		int curr = iterator.Curr;
		int tail = nodes_[curr].GetTailNode();
		// Counts head through tail inclusive; a three-node group returns 3.
		int count = 1;
		while (curr != tail)
		{
			curr = nodes_[curr].next;
			++count;
		}
		return count;
	}

	struct Pointer
	{
		public int Prev;
		/// <summary>
		/// Prev is the node before Curr; the list is singly linked, so unlinking needs it.
		/// </summary>
		public int Curr;

		public Pointer(int prev, int curr)
		{
			Prev = prev;
			Curr = curr;
		}
	}
	
	struct Node
	{
		public int next;
		public uint hash;
		public K key;

		// Head nodes have the index of the tail node of their matching group 
		// bitwise inverted.
		// tail nodes have the index of the head node of their matching group.
		int lastOrFirst; 
		public V value;

		/// <summary>
		/// For a head at 5 with tail at 9, the head stores ~9 = -10, the tail stores 5 and middle
		/// nodes store 0. A one-node group at 5 stores ~5 = -6, so it counts as a head and
		/// GetTailNode gives 5. Indices are at least 1, so the cases never collide.
		/// </summary>
		public void DesignateAsHeadNode(int tailNode)
		{
			lastOrFirst = ~tailNode;
		}

		public void DesignateAsTailNode(int headNode)
		{
			lastOrFirst = headNode;
		}

		public void ClearNodeDesignation()
		{
			lastOrFirst = kNodeNullptr;
		}

		public bool IsGroupHead()
		{
			return lastOrFirst < kNodeNullptr;
		}		
		
		public bool IsGroupTail()
		{
			return lastOrFirst > kNodeNullptr;
		}

		/// <summary>
		/// Meaningful only on a tail node, as GetTailNode is only on a head node.
		/// </summary>
		public int GetHeadNode()
		{
			return lastOrFirst;
		}

		public int GetTailNode()
		{
			return ~lastOrFirst;
		}
	}

	// removes all key-val pairs and calls destructors.
	public void Clear()
	{
		// Keys and values are reset so dropped entries hold no references. The node and bucket
		// arrays are kept for reuse.
		DestroyKeyValueData();
		nValues_ = 0;
		nUniqueKeys_ = 0;
		freeValueIndex_ = 1;
		freeValueListHead_ = kNodeNullptr;

		// A stored 0 decodes to kEmptyBucketPrev, so every bucket reads as empty; the bucket count
		// is unchanged.
		if (buckets_ != null)
			for(int i=0; i<buckets_.Length; ++i)
				buckets_[i] = kNodeNullptr;

		if (nodes_ != null)
			nodes_[0].next = 0;
	}
	public int Count 
	{
		get {return nValues_;}
	}

	public int UniqueKeyCount
	{
		get { return nUniqueKeys_; }
	}

	// makes sure there is room for at least nElements values.
	public void Reserve(int nElements)
	{
		// One slot more, because node 0 is the dummy head: Reserve(100) grows to 101 slots when
		// fewer exist.
		if (nElements > valueCapacity_ - 1)
			GrowValueBuffer(nElements + 1);
	}

	// rehash immediately to a new bucket count. Will not rehash
	// if the new proposed size is smaller than the current number of buckets.
	public void Rehash(int nBuckets)
	{
		// Only grows; a smaller or equal count is ignored.
		if(nBuckets > nBuckets_)
		{
			GrowBucketBuffer(nBuckets);
			// the buckets were just grown, no need to grow again on the next add.
			bGrowBucketsOnNextAdd_ = false;
		}
	}

	// OptimizeForSearch:
	//		Actively tries to optimize the storage of nodes based upon the iteration order
	//		of the hash table. Can significantly speed up Key-to-Value mappings at the expense
	//		of inserts. Intended for cases where searches happen far more often than inserts (after
	//		an initial load phase or similar) This does not guarantee continuity across the whole table, 
	//		just across values that are contained within the same key. Also does not grow the hash table
	//		if the table is currently skewed in ways that make it less than optimal. 
	//		You may have to tweak some parameters to get a well optimized table (reserve, resize, 
	//		and setting MaxLoadFactor properly).
	//
	// IMPORTANT NOTE: This function will invalidate ALL iterators for the table.
	public void OptimizeForLookup()
	{
		if (nValues_ == 0)
			return;
		// in order to maximize search time we walk the key-value list and optimize it for memory
		// locality in order to take advantage of cache and pre-caching reads when
		// iterating
		var newNodeBuffer = new Node[valueCapacity_];

		// Live nodes are copied in list order from index 1 upward, so every group and bucket lands
		// in consecutive slots. For example, 3 live values in a 16-slot buffer occupy 1..3 and
		// freeValueIndex_ becomes 4. Capacity is unchanged.
		int insert = kNodeNullptr;
		int it = nodes_[0].next;
		int reconstIt = 1;
		while (it != kNodeNullptr)
		{
			int hash = HashToBucketIndex(nodes_[it].hash);
			int nextBucketHead = it;
			// insert is the new index of the last node written, which is the predecessor of this
			// bucket's first node.
			SetBucketPrev(hash, insert);

			while (nextBucketHead != kNodeNullptr)
			{
				int currentHash = HashToBucketIndex(nodes_[nextBucketHead].hash);

				if (currentHash != hash)
					break;

				// stuff nodes in order now.
				int tail = nodes_[nextBucketHead].GetTailNode();
				int curIt = nextBucketHead;
				int newTailIndex = reconstIt;
				do
				{
					// insert it to new buffer
					newNodeBuffer[insert].next = reconstIt;
					// Each node's next is replaced when the following node is linked in. The last
					// node copied keeps its old next, which is 0 because it was last in the list.
					newNodeBuffer[reconstIt] = nodes_[curIt];
					// Copied designations point into the old buffer, so they are cleared and
					// rebuilt.
					newNodeBuffer[reconstIt].ClearNodeDesignation();

					insert = reconstIt++;
					if (curIt == tail)
						break;
					curIt = nodes_[curIt].next;
				}
				while (true);

				// fixup head tail links at beginning, end index of next search iteration
				int newTail = reconstIt - 1;
				newNodeBuffer[newTail].DesignateAsTailNode(newTailIndex);
				// For a one-node group the head designation is written last and wins.
				newNodeBuffer[newTailIndex].DesignateAsHeadNode(newTail);
				nextBucketHead = nodes_[tail].next;
			}

			// go to the first node of the next bucket in the overall table
			it = nextBucketHead;
		}

		// this will guarantee bucket heads remain with the old values.
		freeValueListHead_ = kNodeNullptr; // this way new nodes will be grown within the new buffer
		// The old free list refers to the discarded buffer, so new nodes are appended after the
		// packed ones.
		freeValueIndex_ = reconstIt;
		nodes_ = newNodeBuffer;
	}

	public float CurrentLoadFactor
	{
		// For example, 6 keys in 8 buckets gives 0.75.
		get { return nBuckets_ <= 0 ? 0.0f :  (float)nUniqueKeys_/(float)nBuckets_; }
	}

	public float MaxLoadFactor
	{
		get { return maxLoad_; }
		set { maxLoad_ = value; }
	}

	public int BucketCount
	{
		get { return nBuckets_; }
	}


	void IncrementUniqueKeyCount()
	{
		// With 4 buckets at load 1.0, the 4th key gives 5 > 4 and sets the flag. The next Add then
		// grows to 8 buckets even if its key already exists.
		++nUniqueKeys_;

		// we can tell when we are going to exceed the max load factor on the next insert
		// and setup automatically. This does it concurrently with the insert, so that we don't need
		// to do a second lookup at the start of the next insert to see if we can expand or not.
		if ((float)(nUniqueKeys_+1) > MaxLoadFactor*nBuckets_)
			bGrowBucketsOnNextAdd_= true;
	}

	void DecrementUniqueKeyCount()
	{
		--nUniqueKeys_;
		// no auto rollback of growth on erase.
	}

	// helper to locate the group that a given key will be in.
	// if no group is found, returns a Pointer with a curr of 0 (kNodeNullptr)
	// otherwise returns a pointer to the head of the correct group for the given key.
	Pointer FindGroupHead(K key)
	{
		if (buckets_ != null)
		{
			// A node from another bucket ends the search, since each bucket's nodes are
			// contiguous.
			uint hash = (uint)keyCompare_.GetHashCode(key);
			int bucket = HashToBucketIndex(hash);
			int prev = GetBucketPrev(bucket);
			if (prev != kEmptyBucketPrev)
			{
				int next = nodes_[prev].next;
				while(next != kNodeNullptr)
				{
					uint nextHash = nodes_[next].hash;
					int nextBucketHash = HashToBucketIndex(nextHash);
					if(bucket != nextBucketHash)
						break;
					if (nextHash == hash && keyCompare_.Equals(key, nodes_[next].key))
						return new Pointer(prev, next);
					// Jumps from head to tail to skip a group.
					prev = nodes_[next].GetTailNode();
					next = nodes_[prev].next;
				}
			}
		}
		return new Pointer(kNodeNullptr, kNodeNullptr);
	}

	// called after a removal, to fix up values in th buckets to maintain the order guarantee (values in 
	// the same bucket must be ascending iteration order).
	void FixupBucketsAfterErase(int bucket, int prev, int next)
	{
		// we only need to change if the chain needs redirect 
		// (ie if the new node that's entering the chain is 
		// not within our bucket)
		if(next != kNodeNullptr)
		{
			// prev and next surround the removed run. If next lies in another bucket, the run
			// ended this bucket, so that bucket's predecessor becomes prev.
			int hash = HashToBucketIndex(nodes_[next].hash);
			if (hash != bucket)
				SetBucketPrev(hash, prev);
		}

		// can't call get previous for the bucket directly here,
		// we may actually be in that bucket and could have just
		// erased the head
		int nextInThisBucket = nodes_[GetBucketPrev(bucket)].next;

		// if the next element after this bucket(?) isn't in this bucket anymore it's empty
		// make sure that we mark it as empty in the buckets array.
		if (nextInThisBucket == kNodeNullptr 
			|| HashToBucketIndex(nodes_[nextInThisBucket].hash) != bucket)
		{
			SetBucketPrev(bucket, kEmptyBucketPrev);
		}
	}

	// helper function for inserting to a bucket that has no nodes in it. Standard
	// insertion algorithm only differs because of order implementation
	void InsertToEmptyBucket(int bucket, int nodeIndex, int lastOfThisGroup)
	{
		// we need the remainder of the list after this bucket.
		// remember DummyHead->...->BucketHead->... (... is our desired list)
		nodes_[lastOfThisGroup].next = nodes_[0].next;
		// In Add, the head and lastOfThisGroup are the same node, which makes a one-node group.
		nodes_[nodeIndex].DesignateAsHeadNode(lastOfThisGroup);
		// A group for an empty bucket goes to the very front of the list.
		nodes_[0].next = nodeIndex;

		SetBucketPrev(bucket, 0);
		// initialize the bucket after this one to point to this bucket if it has elements
		// This is for preserving order in the list under hash collisions between buckets.
		if (nodes_[lastOfThisGroup].next != kNodeNullptr)
		{
			int nextBucketHash = HashToBucketIndex(nodes_[nodes_[lastOfThisGroup].next].hash);
			// The bucket that used to come first had the dummy as predecessor; now its predecessor
			// is this group's tail.
			SetBucketPrev(nextBucketHash, lastOfThisGroup);
		}
	}

	// causes rehash of all values in the table.
	// can invalidate ALL iterators.
	void GrowBucketBuffer(int newBucketCount)
	{
		// A new array is all zero, so every bucket starts empty. Groups are then moved whole into
		// a rebuilt list, and the next group is read before relinking.
		buckets_ = new int[newBucketCount];
		nBuckets_ = newBucketCount;
		// nodes_ is null until the first value buffer exists.
		if (valueCapacity_ > 0)
		{
			// now walk all our values and insert hash value pairs from scratch into the new table.
			// iterate using the new algorithm (inserting value by value instead of key by key)
			int it = nodes_[0].next;
			nodes_[0].next = kNodeNullptr;
			while (it != 0)
			{
				int lastOfThisGroup = nodes_[it].GetTailNode();
				int nextIt = nodes_[lastOfThisGroup].next;

				// insert this nodes group in the new table
				int bucket = HashToBucketIndex(nodes_[it].hash);
				int bucketBeforeGroup = GetBucketPrev(bucket);
				if (bucketBeforeGroup == kEmptyBucketPrev) // no other nodes in this bucket
				{
					// inserts it like we used to
					InsertToEmptyBucket(bucket, it, lastOfThisGroup);
				}
				else
				{
					// The group joins at the start of a non-empty bucket, right after its
					// predecessor, so no bucket entry changes.
					nodes_[lastOfThisGroup].next = nodes_[bucketBeforeGroup].next;
					nodes_[bucketBeforeGroup].next = it;
				}
				it = nextIt;
			}
		}
	}

	static int GetNextPowerOf2Min4(int currentCapacity)
	{
		// A power of two goes to the next one, anything else doubles, and 4 is the least: 4 gives
		// 8, 6 gives 12, 1 gives 4.
		bool notPow2 = (0 != ((currentCapacity) & (currentCapacity - 1)));
		// never pad at end to be a power of 2.
		int newCapacity = notPow2 ? currentCapacity*2
			: 1 << (int)(1 + Math.Floor(Math.Log(currentCapacity, 2)));
		return Math.Max(newCapacity, 4);
	}

	void DestroyNodeData(int nodeIndex)
	{
		// Drops references; hash and next stay, as the free list and callers' walks still use
		// next.
		nodes_[nodeIndex].value = default(V);
		nodes_[nodeIndex].key = default(K);
	}

	void DestroyKeyValueData()
	{
		if(nValues_ > 0)
		{
			int it = nodes_[0].next;
			while (it != kNodeNullptr)
			{
				DestroyNodeData(it);
				it = nodes_[it].next;
			}
		}
	}
	void ReleaseResources()
	{
		DestroyKeyValueData();

		nodes_ = null;
		buckets_ = null;
	}

	void SetEmptyState()
	{
		nBuckets_ = 0;
		nValues_ = 0;
		nUniqueKeys_ = 0;

		freeValueIndex_ = 1;
		valueCapacity_ = 0;
		freeValueListHead_ = kNodeNullptr;
	}

	void GrowValueBuffer()
	{
		int newCapacity = GetNextPowerOf2Min4(valueCapacity_);
		GrowValueBuffer(newCapacity);
	}

	// causes re allocation possibly invalidates all iterators EXCEPT Enumerators.
	// Memory address for values are not preserved
	void GrowValueBuffer(int newCapacity)
	{
		// newCapacity must not be below valueCapacity_, which the callers keep by only growing.
		// With no free nodes, a slot-by-slot copy keeps every link. Otherwise only free-list links
		// and nodes reachable from the dummy are carried over.
		bool reuseList = freeValueListHead_ == kNodeNullptr;
		var newValues = new Node[newCapacity];
		// copy old values
		if (reuseList) // in this case all value node memory is allocated but unused memory.
		{
			for (int i = 0, max = valueCapacity_; i < max; ++i)
				newValues[i] = nodes_[i];
		}
		else // otherwise we need to insert values individually to preserve what the individual first,last naming is.
		{
			// copy the free list to the new buffer
			int next;
			for (int it = freeValueListHead_; it != kNodeNullptr; it = next)
			{
				newValues[it].next = next = nodes_[it].next;
			}

			// the next element after dummy head needs special treatment.
			// the reason is that 0 which refers to nullptr, is also the index of the head 
			// of the free list and the "END" marker within the key,value traversal list.
			// we iterate the list of values(not the free list) but destroy it from the old allocation.
			newValues[0].next = next = nodes_[0].next;
			int reconstruct = next;
			while (reconstruct != kNodeNullptr)
			{
				newValues[reconstruct] = nodes_[reconstruct];
				reconstruct = nodes_[reconstruct].next;
			}
		}

		nodes_ = newValues;
		valueCapacity_ = newCapacity;

		// on the case we've not got any values, ensure we've reinitialized nodes_[0] correctly
		if (nValues_ == 0)
			nodes_[0].next = kNodeNullptr;
	}

	int GetBucketPrev(int bucket)
	{
		// The stored value is the predecessor index plus one: 0 reads as kEmptyBucketPrev and 1 as
		// the dummy head, so a zeroed array means every bucket is empty.
		return (int)buckets_[bucket] - 1;
	}

	void SetBucketPrev(int bucket, int prevPtr)
	{
		buckets_[bucket] = prevPtr + 1;
	}

	/// <summary>
	/// With 8 buckets, hash 13 gives 13 &amp; 7 = 5; with 12 buckets set by Rehash(12), it gives 13
	/// % 12 = 1.
	/// </summary>
	int HashToBucketIndex(uint hash)
	{
		// number of buckets guaranteed to be at least four, which is a power of 2.
		return (nBuckets_ & (nBuckets_ - 1)) != 0
			// use modulo if not a power of two (for example when 
			// we reserve space that is not a pow of 2.
			? (int)(hash % (uint)nBuckets_)
			// use a bitmask instead of mod for power of 2s
			: (int)(hash) & (nBuckets_ - 1);
	}
}
