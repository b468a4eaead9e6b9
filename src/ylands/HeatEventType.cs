using System; using System.Collections; using System.Collections.Generic; 

namespace ylands
{
	/// <summary>
	/// Type of event caused by heat source
	/// </summary>
	public enum HeatEventType
	{
		/// <summary>
		/// Event describing that new heat source was created
		/// </summary>
		HEAT_SOURCE_CREATED = 0,

		/// <summary>
		/// Event describing that some heat source was destoryed
		/// </summary>
		HEAT_SOURCE_DESTROYED = 1,

		/// <summary>
		/// Describes change in heat source's intensity (heat emitted / second)
		/// </summary>
		HEAT_SOURCE_INTENSITY_CHANGED = 2
	}
	
} // namespace ylands
