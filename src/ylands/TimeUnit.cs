/*
 * Selects whether a duration counts in real seconds or in-game hours.
 */
namespace ylands
{
	public enum TimeUnit
	{
		RealSeconds,
		GameHours
	}
}
