/*
 * Has one real value, CALL_HORSE at 0; _BEGIN, _END and _COUNT bound the range 0 to 1.
 */
namespace ylands
{
	public enum CallPetAnim
	{
		_BEGIN = 0,
		CALL_HORSE = 0,
		_END = CALL_HORSE + 1,
		_COUNT = CALL_HORSE + 1
	}
}
