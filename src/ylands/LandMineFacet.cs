/*
 * Editor facet, shown as Landmine, that attaches a new LandMine module bound to itself to each new
 * entity.
 */
using ylands.persistence;

namespace ylands
{
	[EditorDisplayName( "Landmine" )]
	public class LandMineFacet : ExplosiveFacet
	{
		public override void SetupInstance(Entity newObject)
		{
			var tremine = new LandMine();
			tremine.Facet = this;
			newObject.AddModule(tremine);
		}
	}
}
