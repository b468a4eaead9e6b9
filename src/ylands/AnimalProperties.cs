/*
 * Lists three property keys valued 0 to 2, so _COUNT is 3.
 */
namespace ylands
{
	public enum AnimalProperties
	{
		HP,
		HP_MAX,
		OWNER_UID,
		_COUNT
	}
	
	
} // namespace ylands
