/*
 * A byte-backed enum with two values: FULL is 0 and UNIT_PER_USE is 1.
 */
namespace ylands
{
	public enum ChargeLossType : byte
	{
		FULL = 0,
		UNIT_PER_USE = 1
	}
}
