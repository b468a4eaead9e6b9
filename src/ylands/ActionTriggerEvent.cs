namespace ylands
{
	/// <summary>
	/// The state of an action trigger.
	/// </summary>
	public enum ActionTriggerEvent
	{
		/// <summary>
		/// The values are combinable bits: DOWN is 1 and UP is 2.
		/// </summary>
		NONE,
		DOWN,
		UP,

		// Trigger up and down within delay
		TAP = UP | 0x04,
		/// <summary>
		/// PRESS_START is 8 and, unlike PRESS_END, does not include the UP bit.
		/// </summary>
		PRESS_START = 0x08,
		/// <summary>
		/// PRESS_END is 18, so a check for the UP bit also matches it.
		/// </summary>
		PRESS_END = UP | 0x10,
		/// <summary>
		/// DOUBLE_TAP is 33, so a check for the DOWN bit also matches it.
		/// </summary>
		DOUBLE_TAP = DOWN | 0x20
	}

	
} // namespace ylands
