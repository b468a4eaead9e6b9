namespace ylands {
	public enum DamageCause {
		/// <summary>
		/// _START can refer to UNDETERMINED before that member is declared; its value is 1.
		/// </summary>
		_START = UNDETERMINED,

		UNDETERMINED = 1,   // dealt from unknown/undetermined cause
		HIT_BY_ACTOR = 2,
		HIT_BY_PROJECTILE = 3,
		OVERHEATING = 4,    // overheat type (too warm/too hot)
		FREEZING = 5,       // freeze type (too cold/too cold)
		STARVING = 6,       // lack of food
		SUFFOCATION = 7,    // suffocation (e.g. when player got under the world - under the map)
		FALL = 8,           // too high fall
		EXPLOSION = 9,      // explosion
		WRATH_OF_ADMIN = 10,// damage that cant be avoided
		WEAR_AND_TEAR = 11, // single point damage
		SCRIPT = 12,        // damage invoked by scripting
		/// <summary>
		/// _END is 13, one past SCRIPT.
		/// </summary>
		_END,               // do not use directly. use the _START identificator

		// Internal use only:
		MELEE_HIT = HIT_BY_ACTOR,
		/// <summary>
		/// MELEE_HIT and RANGED_HIT are aliases and compare equal to HIT_BY_ACTOR and
		/// HIT_BY_PROJECTILE.
		/// </summary>
		RANGED_HIT = HIT_BY_PROJECTILE,
	};
}
