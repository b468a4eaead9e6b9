/*
 * Holds designer-set data for ranged weapon prototypes, which also need an ItemPrototype facet.
 * ProjectileHandler reads Projectile, Damage, DamageType, BlastRadius and
 * TimeBeforeDestroyingBullet when launching. ProjectileTrajectory reads ProjectileSpeed to compute
 * the shot speed.
 */
using System;

namespace ylands
{
    [RequiresPrototypeFacets(typeof(ItemPrototype))]
    public abstract class RangedWeaponFacet: EntityPrototypeFacet
    {
        public int Damage;
        public DamageType DamageType;

        [Editor(Description = "Physically spawn the projectile.\r\n\t\t" +
        "This is useful for bows, crossbows, grenade launchers - any weapon when we want to see projectile.  \r\n\t\t" +
        "If false, will use hitscan for shooting. ")]
        public bool SpawnProjectile;

        [Editor(Description = "Will be used only if spawn projectile is selected")]
        public PrefabReference Projectile;
        /// <summary>
        /// Base speed: bows multiply it by draw time, and other weapons subtract elapsed time from
        /// it.
        /// </summary>
        public float ProjectileSpeed;

        [Editor(Description = "Blast radius for explosive weapons such as grenade launcher")]
        public float BlastRadius;

        public float EffectiveRange;

        [Editor(Description = "0 for absolute accuracy, 1 for fairly random.")]
        public float Accuracy;

        [Editor(Description = "How many bullets will be released with one shot.")]
        public int BulletsPerShot = 1;

        public AmmoFacet.AmmoType AmmoType;

        public WeaponType Type;

        /// <summary>
        /// Seconds a projectile stays stuck in its target before fading; ProjectileHandler passes
        /// it as the vanishing time.
        /// </summary>
        public float TimeBeforeDestroyingBullet = 0.5f;

        public bool IsUsingFirearmCrosshair = true;

        public string ItemAnimation;

        [OptionalEditor(Group="Sounds", Name = "Shot Sound")]
        public AudioReference ShotSound;

        [HideInEditor]
        public string TranslatedAmmoName()
        {
            return AmmoFacet.GetTranslatedName(AmmoType);
        }

        /// <summary>
        /// We must keep the number explicitly because these are sent over network and we want to preserve nums after update
        /// </summary>
        public enum WeaponType
        {            
            Revolver = 0,
            Rifle = 1,
            Shotgun = 2,
            CrossBow = 3,
            Bow = 4,
            SmallCrossbow = 5,
            InvalidGun = -1,
        }
    }
}
