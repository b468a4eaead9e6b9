/*
 * Prototype facet that gives each new instance an EnergyLockModule and reserves one property slot,
 * matching that module's single LOCKED property.
 */
namespace ylands
{
    public class EnergyLockFacet : EntityPrototypeFacet
    {
        public EnergyLockFacet()
        {
        }

        public override void SetupInstance(Entity newObject)
        {
            newObject.AddModule(new EnergyLockModule());
        }

        public override int ReservedPropertyCount { get { return 1; } }
    }
}
