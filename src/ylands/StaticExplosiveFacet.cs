/*
 * Editor facet, shown as Static Explosive, that attaches a new StaticExplosive module bound to
 * itself to each new entity.
 */
using ylands.persistence;

namespace ylands
{
	[EditorDisplayName("Static Explosive")]
	public class StaticExplosiveFacet : ExplosiveFacet
	{
		public override void SetupInstance(Entity newObject)
		{
			var tremine = new StaticExplosive();
			tremine.Facet = this;
			newObject.AddModule(tremine);
		}
	}
}
