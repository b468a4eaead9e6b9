/*
 * Prototype data for heat sources: temperature, effect radius and open-fire flag. Each new
 * instance gets a fresh HeatSourceModule.
 */
namespace ylands {

    public class HeatSourceFacet : EntityPrototypeFacet {
        public int Temperature;
        public float EffectRadius;
        public bool IsOpenFire;

        public override void SetupInstance(Entity newObject) {
            newObject.AddModuleUnchecked(new HeatSourceModule());
        }
    }

}
