/*
 * Three skin colours plus NotDef. _ValidOptionCount (3) excludes NotDef, while _COUNT (4) includes
 * it.
 */
namespace ylands
{
	public enum ETextureColorsSkins : byte
	{

		White = 0,

		Brown = 1,
		
		Black = 2,

		NotDef = 3,

		_COUNT = 4,
		
		_ValidOptionCount = 3
	}
}
