using UnityEngine;

namespace TerrainEngine
{
	/// <summary>
	/// Storage used internally to filter surface transitions in the search operations
	/// </summary>
	public enum SurfaceTransitionType : int
	{
		/// <summary>
		/// None is 0, so it is the value of an unset field.
		/// </summary>
		None = 0,
		Ground = 1,
		Ceiling = 2
	}
}
