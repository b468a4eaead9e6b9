/*
 * Sixteen byte-sized colours, from White at 0 to Black at 15; _END and _COUNT are both 16.
 */
namespace ylands
{
	public enum ETextureColors : byte
	{
		_BEGIN = 0,
		White = _BEGIN,
		Yellow,
		Orange,
		Red,
		Pink,
		Beige,
		Lilla,
		BlueLight,
		Blue,
		BlueDark,
		BlueGreenish,
		GreenLight,
		GreenDark,
		Brown,
		Grey,
		Black,

		_END,

		_COUNT = _END
	}
}
