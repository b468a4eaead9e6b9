using UnityEngine;

namespace ylands
{
	public enum AnimalReactionTime
	{
		// Used for decision making before the creature is triggered into escaping behaviour
		INSTANT = -1,

		/// <summary>
		/// Only INSTANT is negative; the other reaction times run from 0 to 4.
		/// </summary>
		VERY_FAST = 0,
		FAST = 1,
		NORMAL = 2,
		SLOW = 3,
		VERY_SLOW = 4,
	}

	
} // namespace ylands
