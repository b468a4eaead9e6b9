/// <summary>
/// The parts of FloatPriorityQueue that do not depend on its element type.
/// </summary>
public static class FloatPriorityQueueCommon
{
	/// <summary>
	/// One heap slot: the priority and the handle of the element.
	/// </summary>
	public struct HeapEntry
	{
		public float Key;
		public int HandleIndex;
	}

	/// <summary>
	/// Links the handle slots above 0 whose heap index is negative (unused) into the free list, lowest first, and
	/// returns its head (-1 for an empty list). A free slot holds -2 - (next free slot), so the last one holds -1.
	/// </summary>
	public static int BuildCanonicalFreeListFromNegativeElements(int[] handleToHeapIndex, int capacity)
	{
		int head = -1;
		for (int i = capacity - 1; i >= 1; i--)
		{
			if (handleToHeapIndex[i] < 0)
			{
				handleToHeapIndex[i] = -2 - head;
				head = i;
			}
		}
		return head;
	}
}
