/*
 * Editor-visible facet that sets up a catapult by attaching a new Catapult module linked back to
 * this facet.
 */
using ylands.persistence;

namespace ylands
{
    [EditorDisplayNameAttribute("Catapult")]
    public class CatapultFacet : MachineFacet
    {
        public CatapultFacet()
        {
        }

        public override void SetupInstance(Entity newObject)
        {
            newObject.AddModule(new Catapult() { Facet = this });
        }
    }
}
