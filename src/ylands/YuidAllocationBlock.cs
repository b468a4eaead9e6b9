namespace ylands
{
	/// <summary>
	/// A run of consecutive uids reserved in advance and handed out one by one. The default value is an empty
	/// block.
	/// </summary>
	public struct YuidAllocationBlock
	{
		uint _next;
		int _remaining;

		public YuidAllocationBlock(Yuid first, int count)
		{
			_next = first.Value;
			_remaining = count;
		}

		public bool HasFree
		{
			get { return _remaining > 0; }
		}

		public int Remaining
		{
			get { return _remaining; }
		}

		/// <summary>
		/// The uid the next allocation gives.
		/// </summary>
		public Yuid PeekNext()
		{
			return new Yuid(_next);
		}

		/// <summary>
		/// The next uid of the block, or Empty when the block is used up.
		/// </summary>
		public Yuid AllocateIfHasFree()
		{
			if (_remaining <= 0)
				return Yuid.Empty;
			_remaining--;
			return new Yuid(_next++);
		}
	}
}
