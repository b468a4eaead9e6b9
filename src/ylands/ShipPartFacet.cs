/*
 * Adds a ShipPartModule linked back to this facet, whose BoatPart names the part kind.
 */
namespace ylands
{
	public class ShipPartFacet : EntityPrototypeFacet
	{
		public BoatPrototype.Boat_Part BoatPart;

		public override void SetupInstance(Entity newObject)
		{
			newObject.AddModule(new ShipPartModule
			{
				Facet = this
			});
		}
	}
}
