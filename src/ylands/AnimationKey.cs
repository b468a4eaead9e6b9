/*
 * Maps constant names to string keys, and names and strings often differ: HIT is "HitMe" and
 * FIDDLE_KNEEL is "UseLow". Callers receive the string, not the name, so renaming a constant
 * leaves behaviour alone, while editing a string changes the key every caller passes.
 */
namespace ylands
{
	public static class AnimationKey
	{
		public const string FIDDLE_KNEEL = "UseLow";
		public const string PRESS = "PushButton";
		public const string FIDDLE_STAND = "Use";
		public const string PICK_UP = "PickUp";
		public const string CHOP = "Chop";
		public const string CHOP_DIG = "ChopDig";
		public const string HIT = "HitMe";
		public const string EAT = "Eat";
		public const string FISHING = "Fishing";
		public const string BATTLE_STANCE = "ChopUpperBody";
		public const string ONE_CHOP = "OneChop";
		/// <summary>
		/// This name is in mixed case, unlike its neighbours, so references must spell it One_DIG
		/// exactly.
		/// </summary>
		public const string One_DIG = "OneDig";
		public const string DRINK = "Drink";
		public const string MOUNT = "Mount";
		public const string FEED_HORSE = "Feed";
		public const string SAW = "Saw";
		public const string SAW_VERTICAL = "SawVertical";
		public const string DRILL = "Drill";
		public const string RANGE_BOW = "ShootingBow";
		public const string SHOOT = "Shoot";
		public const string RELOAD = "Reload";
		public const string RELOAD_FORCED = "ForcedReload";
		public const string RANGED_TYPE = "RangedType";
		public const string HOLDING_WEAPON = "HoldingWeapon";
		public const string DIG_SHOVEL = "DigShovel";
		public const string DIG_PICK = "DigPick";
		public const string USE_TORCH = "UseTorch";
	}
	
	
} // namespace ylands
