using System;

namespace TerrainEngine
{
	/// <summary>
	/// Chunk states.
	/// </summary>
	/// 
	[Flags]
	public enum ChunkStates :
		short
	{
		None = 0,
		/// <summary>
		/// Occluded uses bit 0; further states need distinct powers of two to combine.
		/// </summary>
		Occluded = 1,  
	}
}
