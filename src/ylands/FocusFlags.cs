namespace ylands
{
	/// <summary>
	/// Focus flags specifying focus groups in which context users can work with focused object.
	/// </summary>
	public enum FocusFlags : uint
	{
		/// <summary>
		/// Single-bit flags, so they can be combined.
		/// </summary>
		None = 0,

		/// <summary>
		/// Focused object can be looted.
		/// </summary>
		Lootable = 1 << 0,

		/// <summary>
		/// Focused object can be attacked.
		/// </summary>
		Attackable = 1 << 1,

		/// <summary>
		/// Focused object does not have any
		/// special interaction and falls back to hand interaction.
		/// </summary>
		FallenBackToHandInteraction = 1 << 2,

		/// <summary>
		/// Focused object does have any special interaction
		/// Focus area will show up specifying that user can interact with object such as it's for instance a door.
		/// </summary>
		HasExtraHandInteraction = 1 << 3
	}
}
