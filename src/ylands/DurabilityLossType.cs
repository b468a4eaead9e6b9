/*
 * A byte-backed enum: ABSOLUTE is 0 and PERCENTAGE_OF_MAX is 1.
 */
namespace ylands
{
	public enum DurabilityLossType : byte
	{
		ABSOLUTE = 0,
		PERCENTAGE_OF_MAX = 1
	}
}
