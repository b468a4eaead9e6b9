/*
 * Implementers supply a localized name string and a visual prefab reference.
 */
namespace ylands
{
	public interface IAccountPropertyDescriptor
	{

		string GetLocalizedName();

		PrefabReference GetVisual();

	}

}
