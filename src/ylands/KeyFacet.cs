/*
 * Prototype facet that attaches a KeyModule to every new instance and reserves one property slot
 * for its LOCK id.
 */
namespace ylands
{
    public class KeyFacet : EntityPrototypeFacet
    {
        public KeyFacet()
        {
        }

        public override void SetupInstance(Entity newObject)
        {
            newObject.AddModule(new KeyModule());
        }

        public override int ReservedPropertyCount { get { return 1; } }
    }
}
