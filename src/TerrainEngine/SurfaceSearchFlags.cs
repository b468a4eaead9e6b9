using System;

namespace TerrainEngine
{
	/// <summary>
	/// BitFirstHit and BitStartAbove add no bit: they mean BitClosest or BitStartBelow is absent,
	/// so test those bits instead.
	/// </summary>
	[Flags]
	public enum SurfaceSearchFlags {
		/// <summary>
		/// Default, BitFirstHit, BitStartAbove and PreferAbove are all 0 and cannot be told apart.
		/// </summary>
		Default = 0,
		
		/// <summary>
		/// First hit.
		/// 
		/// <para>Search stops at the first solid hit: if the search is going up, it
		/// will stop at the closest floor found; if going down, it will stop at
		/// the closest ceiling.</para>
		/// </summary>
		BitFirstHit = 0,
		
		/// <summary>
		/// Search closest.
		/// 
		/// <para>Search for the closest hit, either going up (close floor) or down (close
		/// ceiling) from the starting position</para>
		/// </summary>
		BitClosest = 1 << 0,
		
		/// <summary>
		/// Start the search below. When starting under a
		/// terrain chunk, it will find the closest floor if going up or a
		/// ceiling if going down. 
		/// </summary>
		BitStartBelow = 1 << 1,
		
		/// <summary>
		/// Start the search above.
		/// 
		/// <para>When starting a search from above a terrain chunk, the function will
		/// find the closest ceiling (if going down) or floor (if going up).</para>
		/// </summary>
		BitStartAbove = BitFirstHit,
		
		/// <summary>
		/// When doing a search, whenever a transition from air to floor is found,
		/// the search is stopped. This flag prevents that transition from
		/// stopping the search.
		/// </summary>
		BitOnlyGround = 1 << 2,
		
		/// <summary>
		/// When doing a search, whenever a transition from floor to air is found,
		/// the search is stopped. This flag prevents that transition from
		/// stopping the search.
		/// </summary>
		BitOnlyCeiling = 1 << 3,
		
		/// <summary>
		/// Equals Closest (1), since BitStartAbove contributes no bit; Closest_StartBelow is 3.
		/// </summary>
		Closest_StartAbove = BitClosest | BitStartAbove,
		Closest_StartBelow = BitClosest | BitStartBelow,
		
		/// <summary>
		/// PreferAbove is 0, the same as Default; PreferBelow is 2, the same as BitStartBelow.
		/// </summary>
		PreferAbove = BitFirstHit | BitStartAbove,
		PreferBelow = BitFirstHit | BitStartBelow,
		
		/// <summary>
		/// Search for the closest hit, either going up (close floor) or down
		/// (close ceiling) from the starting position
		/// </summary>
		Closest = BitClosest,
	}
}
