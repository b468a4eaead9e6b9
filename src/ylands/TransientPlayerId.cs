using UnityEngine;
using UdpKit;

namespace ylands
{
	/// <summary>
	/// Transient ids are short-lived ids that can be used for things that can't use
	/// the space-expensive reliable ids.
	/// </summary>
	/// <remarks>
	/// This cannot be == checked, and shouldn't need to be == checked.
	/// </remarks>
	public struct TransientPlayerId
	{
		public readonly byte Value;

		public TransientPlayerId(byte value)
		{
			Value = value;
		}

		public bool IsEmpty
		{
			// 0 means no player, which leaves 1 to 255 as usable ids.
			get { return Value==0; }
		}
	}
}
