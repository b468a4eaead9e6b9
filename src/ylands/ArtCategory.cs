/*
 * Lists twelve categories valued 0 to 11; _COUNT, hidden from the editor, is 12.
 */
namespace ylands
{
	public enum ArtCategory
	{
		DEFAULT,
		WOOD,
		GRASS,
		DIRT,
		METAL,
		CLOTH,
		STONE,
		BODY,
		WATER,
		SAND,
		GLASS,
		ICE,
		[HideInEditor]
		_COUNT
	}
	
} // namespace ylands
