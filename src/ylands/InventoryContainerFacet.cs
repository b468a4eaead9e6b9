/*
 * A prototype facet whose setup adds nothing to the new entity.
 */
namespace ylands
{
	public class InventoryContainerFacet : EntityPrototypeFacet
	{
		public override void SetupInstance (Entity newObject)
		{

		}
	}
}
