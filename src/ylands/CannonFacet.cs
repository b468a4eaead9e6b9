/*
 * Holds per-type cannon settings: timings, shot speed and damage, sounds, prefabs and ammo type.
 * For each created entity it adds a Cannon module bound to this facet and reserves the five
 * property slots that module uses.
 */
namespace ylands
{
    public class CannonFacet : MachineFacet
    {
        public float WickCombustionTime;
        public float ReloadTime;

        public float ShotSpeed;
        public int ProjectileDamage;
        public AudioReference IgnitedSound;
        public AudioReference ShotSound;
        public AudioReference ReloadSound;
        public PrefabReference ProjectilePrefab;
        public PrefabReference PlayerFusePrefab;
        public AmmoFacet.AmmoType AmmoType;
            
        public override void SetupInstance(Entity newObject)
        {
            newObject.AddModule(new Cannon()
            {
                Facet = this
            });
        }

        public override int ReservedPropertyCount
        {
            get
            {
                return (int) Cannon.Properties._COUNT;
            }
        }
    }
}
