/*
 * Base for bows and firearms. It declares the shooting, ammo-text and crosshair hooks, the layout
 * of the loaded-count property slot and defaults for weapons without a magazine. It also holds the
 * shared hitscan: each ray is cast up to the facet's EffectiveRange and ignores the shooter and
 * the shooter's mount. A hit adds terrain particles and a decal, then plays impact effects, with
 * damage applied only on the master.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using ylands.gui;


namespace ylands
{
    public abstract class RangedWeaponModule : PermanentModuleBase
    {
       /// <summary>
       /// BULLETSCOUNT is slot 0 and _COUNT works out to 1, which is the number of slots a subclass
       /// reserves in OnAttach when it stores a loaded count.
       /// </summary>
       public enum Properties
        {
            _BEGIN = 0,

            BULLETSCOUNT = _BEGIN,

            _END,

            _COUNT = _END - _BEGIN
        }

        protected Item _weaponItem;

        public abstract bool IsFireArm();
        public abstract RangedWeaponFacet Facet { get; }   
       

        public abstract void Shoot(Player player, Ray[] rays, float tDrawEnd = 0f);
        public abstract void ReleaseProjectile(Player player, Ray ray, float drawTime = 0f);
        public abstract string GetAmmoText(string totalAmmoCount);
        public abstract void RestWeapon(Player player);
        public abstract void SetCrossHair(bool aiming = false);
        protected readonly Vector2 RETICLE_SIZE_DEFAULT = new Vector2(200, 200);
        protected readonly Vector2 RETICLE_SIZE_AIMING = new Vector2(18, 18);


        protected const string FIREARM_CROSSHAIR = "GUI/supercross"; 
        protected const string BOW_CROSSHAIR = "GUI/superbowcross"; 

        protected RangedWeaponModule() { }

        public virtual void Reload(Player player)
        {
        }

        public virtual void PlayParticle(Player player)
        {
        }

        public virtual void Prepare(Player player, float tStart)
        {
        }

        /// <summary>
        /// Weapons without a magazine report 0 and ignore writes.
        /// </summary>
        public virtual int LoadedBulletsCount
        {
            get { return 0; }
            set { }
        }

  /// <summary>
  /// The impact category starts as the terrain category at the point on the collider bounds nearest
  /// the hit. If an entity was hit, that entity's prototype category replaces it. Only the master
  /// applies damage, but every caller plays the metal-on-surface effect.
  /// </summary>
  public void PlayDamageParticle(Player player, RaycastHit hit)
        {
            CEntityScript entityScript = hit.collider.gameObject.GetComponentInParent<CEntityScript>();
            ArtCategory impactArtCategory;
            
            Vector3 pointInCollider = hit.collider.ClosestPointOnBounds(hit.point);
            impactArtCategory = TerrainUtil.GetArtCategoryAt(player.World.Engine, pointInCollider);
            if (entityScript != null)
            {
                impactArtCategory = entityScript.Entity.Prototype.ArtCategory;
                if (g.IsMaster)
                {
                    entityScript.Entity.UReceiveDamage(this.Facet.Damage, player, DamageCause.HIT_BY_PROJECTILE, this.Facet.DamageType);
                }
            }
            this.Entity.ApplyDamageEffects(ArtCategory.METAL, impactArtCategory, pointInCollider);
        }
        
        public void Hitscan(Player player, Ray[] rays)
        {
            TerrainEngine.WorldEngine engine = player.World.Engine;
            RaycastHit hit;
            foreach (var ray in rays)
            {
                if (Physics.Raycast(ray, out hit, Facet.EffectiveRange))
                {
                    if (hit.collider.gameObject == player.GO)
                    {
                        return;
                    }

                    CPlayerScript playerScript = hit.collider.gameObject.GetComponentInParent<CPlayerScript>();
                    if (playerScript != null && playerScript.Player == player)
                    {
                        return;
                    }

                    CEntityScript entityScript = hit.collider.gameObject.GetComponentInParent<CEntityScript>();
                    // A rider's rays pass over hits on the animal being ridden.
                    if (player.IsMounted() && entityScript != null && entityScript.Entity == player.GetMountedAnimal())
                    {
                        return;
                    }

                    // Terrain particles keep the hit's x and z but take their height from
                    // SwimInfo.CalculateHeight.
                    if (hit.collider.gameObject.layer == g.Constant.LayerTerrain)
                    {
                        Vector3 terrainPos = new Vector3(
                            hit.point.x,
                            player.Motion.SwimInfo.CalculateHeight(engine, hit.point),
                            hit.point.z);
                        player.Script.Particles.DisplayParticle(terrainPos, hit.point);
                    }
                    ShowDecal(hit);
                    PlayDamageParticle(player, hit);
                }
            }
        }
        private void ShowDecal(RaycastHit hit)
        {
            Decal d = DecalManager.Instance.SpawnDecal(0, hit.point, hit.normal);
            d.SetRandomMaterial();
        }
    }
}
