namespace TerrainEngine
{
	/// <summary>
	/// Directions in which fluids can flow.
	/// </summary>
	public enum FluidDirections : byte {
		/// <summary>
		/// Bit values combine by OR (LEFT|FORWARD is 5), though the enum has no Flags attribute.
		/// </summary>
		NONE = 0,
		
		LEFT = 1,
		RIGHT = 2,
		FORWARD = 4,
		BACKWARD = 8,
		
		BOTTOM = 16
	}
}
