/*
 * Models a bow as a ranged weapon with no magazine. Prepare checks for ammo, stores when the draw
 * began and starts the draw sound and animation. Shoot acts only while the player reports
 * PreparingRanged. It turns the time since that stored start into projectile speed, or runs a
 * hitscan. RestWeapon then takes one arrow and clears the start time.
 */
using System;
using Base.Assets;
using UnityEngine;
using ylands.gui;
using ylands.persistence;
using ylands.net;

namespace ylands
{
    public class BowModule : RangedWeaponModule
    {
        public static int BinaryFormatVersion = 2; 

        public BowModule () {}

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            // A bow keeps no per-instance properties, so it reserves zero slots in the entity's
            // property buffer, while FireArmModule reserves one.
            this._SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
            _weaponItem = this.Entity.GetModule<Item>();
        }

        public BowFacet BowFacet { get; set; }

        public override RangedWeaponFacet Facet { get { return BowFacet; } }

        public override bool IsFireArm()
        {
            return false;
        }

       /// <summary>
       /// Nothing is stored for a bow now, but versions below 2 still carry one int, which is read
       /// and dropped so the stream stays aligned.
       /// </summary>
       public override void DeserializeFromBinary(
            BinaryDeserializer s,
            ObjectReadContext context,
            int selfFormatVersion)
        {
            // versions before 2 had an extra int, which is not needed anymore
            if (selfFormatVersion < 2)
            {
                // not used
                s.ReadInt();
            }
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
        }




        /// <summary>
        /// The draw time is tDrawEnd minus the RangedPrepareStart set in Prepare. For example, a
        /// draw started at 10.0 and released at 11.5 passes 1.5 to ComputeProjectileSpeed.
        /// </summary>
        public override void Shoot(Player player, Ray[] rays, float tDrawEnd = 0f)
        {
            if (player.PreparingRanged)
            {
                 AudioReference shotsound =  this.Facet.ShotSound;
                 player.World.SimulateSound(player.Position, shotsound.AudioStrength, player);
		         CSingleton<CAudioManager>.Instance.PlaySound(shotsound.RandomClip, player.Position, ESoundType.ImpactSound, 1f, "Player");     
                 
                if (this.Facet.SpawnProjectile)
                {
                    foreach (var ray in rays)
                    {
                        if(g.IsMaster)
                        {
                            var evt = new EvtShootProjectile();
                            evt.Origin = ray.origin;
                            evt.Direction = ray.direction;
                            evt.Speed = tDrawEnd - player.RangedPrepareStart;
                        }
            
                        // This must run before RestWeapon, which sets RangedPrepareStart to -1 and
                        // would turn the draw time into tDrawEnd + 1.
                        ReleaseProjectile(player, ray, tDrawEnd - player.RangedPrepareStart);
                    }
                }
                else
                {
                    Hitscan(player, rays);
                }

                RestWeapon(player);
                player.ToggleAnimation("ShootingBow", false);
                player.ToggleActiveItemAnimation("ShootingBow", false);
            }
        }

        /// <summary>
        /// Consumes one unit of ammo per shot, not per ray, unless the bow is a catalog object or
        /// cube ammo sits in the hotbar. It then reports the release and resets the draw start to
        /// -1.
        /// </summary>
        public override void RestWeapon(Player player)
        {
            bool isCatalogItem = (this._weaponItem.Flags & ItemFlags.Mask_CatalogObject) != ItemFlags.None;

            if (!isCatalogItem && !player.HasCubeAmmoInHotbar(Entity))
            {
                var itemstack = player.GetAmmoItem(Entity);
                itemstack.Count--;
            }
            player.Callbacks.OnRangedRelease(this);
            player.RangedPrepareStart = -1;
            player.ToggleAnimation("Shoot", false);
        }

        public override void ReleaseProjectile(Player player, Ray ray,float drawTime = 0f)
        {
            // Speed depends on the facet and on how long the string was held. FireArmModule
            // instead always uses a fixed ProjectileSpeed.
            float projectileSpeed = ProjectileTrajectory.ComputeProjectileSpeed(this.Facet, drawTime);
            ProjectileHandler.Launch(ray, player, Facet, projectileSpeed);
        }

        public override string GetAmmoText(string totalAmmoCount)
        {
            return totalAmmoCount.ToString();
        }

        /// <summary>
        /// A draw starts only if ammo is in the inventory, cube ammo is in the hotbar, or the bow
        /// is a catalog object, and only if the player can act. Only the local player sees the
        /// out-of-ammo warning.
        /// </summary>
        public override void Prepare(Player player, float tStart)
        {
            bool isCatalogItem = (this._weaponItem.Flags & ItemFlags.Mask_CatalogObject) != ItemFlags.None;
            //if has backup ammo (in inventory or hotbar)
            if (player.HasEnoughAmmoInInventory(Entity) || isCatalogItem || player.HasCubeAmmoInHotbar(Entity) )
            {
                if (player.CanAct)
                {
                    AudioReference drawbowsound =  this.BowFacet.DrawBowSound;
                    player.World.SimulateSound(player.Position, drawbowsound.AudioStrength, player);
		            CSingleton<CAudioManager>.Instance.PlaySound(drawbowsound.RandomClip, player.Position, ESoundType.ImpactSound, 1f, "Player");    
                    float drawTime = BowFacet.DrawTime;
                    player.RangedPrepareStart = tStart;
                    if (player.IsLocal)
                    {
                        // Only the local player's callbacks receive the facet's full DrawTime.
                        player.Callbacks.OnRangedPrepare(drawTime);
                    }

                    player.ToggleAnimation("ShootingBow", true);
                    player.ToggleActiveItemAnimation("ShootingBow", true);
                }
            }
            else
            {
                if (player.IsLocal)
                    ylands.gui.g.ShowWarning(g.LangManager.GetTextValue("character.shooting.outofammo"));
            }
        }

        public override void SetCrossHair(bool aiming = false)
        {
            var crosshair = Base.Assets.AssetManager.Instance.Load<Sprite>(BOW_CROSSHAIR);
            
            // InverseLerp clamps Accuracy to 0..1 and Lerp maps it onto a spread of 5 to 30.
            // Accuracy 0.5 gives 17.5, and any value above 1 stays at 30. Aiming replaces this
            // with a fixed 5.
            float reticleSpreadMultiplier = Mathf.Lerp(5f, 30f, Mathf.InverseLerp(0f,1f ,Facet.Accuracy));
            ylands.gui.g.YCanvasGUI.ShowCrosshair(true, crosshair, aiming ? 5f : reticleSpreadMultiplier , new Vector2(20,10) );
        }
    }
}
