namespace ylands
{
	/// <summary> Lists possible content types for hotbar slots.</summary>
	public enum HotbarSlotContentType
	{
		/// <summary>
		/// EMPTY is 0, the default value.
		/// </summary>
		EMPTY,
		ITEM,
		CUBE_SPAWN_CHAIN_LINK,
		CUBE_ANIMAL,
		CUBE_ENTITY,
		RECIPE,
		GAME_LOGIC,
		CUBE_VEHICLE,
	}
}
