/*
 * Models a gun whose loaded round count is kept in one property-buffer slot and saved with the
 * entity. Shoot is gated by IsReadyToShoot, loaded ammo and a fire-rate timer. It then plays
 * effects, has the master broadcast projectile events and subtracts BulletsPerShot. Next it fires
 * projectiles or a hitscan, and it reloads once the magazine is empty. Reload plays local effects
 * and passes the ammo transfer to WuReloadGun.Fire, which clears IsReadyToShoot, so shots are
 * refused until that flag is set again.
 */
using System;
using System.Runtime.CompilerServices;
using Base.Assets;
using UnityEngine;
using ylands.gui;
using ylands.persistence;
using ylands.net;


namespace ylands
{
    [Script(
        Name = "Firearm",
        Description = "")]
    public class FireArmModule : RangedWeaponModule
    {
        private const int BinaryFormatVersion = 2;

        public bool AnimationPlayed;
        private ParticleSystem _particleSystem;        
        /// <summary>
        /// Enforces the gap between shots. Shoot starts it with a length of 1 / Firerate seconds.
        /// </summary>
        private PassiveTimer _firerateTimer = new PassiveTimer();


        public FireArmModule () {}

        [Script(
            Name = "Projectile count",
            Description = "")]
        public override int LoadedBulletsCount
        {
            get { return (int)GetProperty((byte)Properties.BULLETSCOUNT); }
            set
            {
                // The value is clamped to 0..MagazineSize. With a magazine of 6, setting 9 stores
                // 6 and setting -2 stores 0.
                SetProperty(
                    (byte)Properties.BULLETSCOUNT,
                    Mathf.Max(0, Mathf.Min(FireArmFacet.MagazineSize, value)));
            }
        }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            // Reserves Properties._COUNT slots, which is one slot, holding BULLETSCOUNT for
            // LoadedBulletsCount.
            this._SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
            _weaponItem = this.Entity.GetModule<Item>();
        }

        /// <summary>
        /// Version 0 data has no count, so it loads as an empty magazine. The int is read before
        /// the obsolete check so the stream stays aligned. When a save is loading and
        /// RemoveModuleIfObsolete returns true, the value is discarded.
        /// </summary>
        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            int initialBulletsLoaded = 0;
            if (selfFormatVersion > 0)
            {
                initialBulletsLoaded = s.ReadInt();
            }
            if (!context.IsSaveLoad || !this.RemoveModuleIfObsolete<RangedWeaponFacet>((int)Properties._COUNT))
            {
                LoadedBulletsCount = initialBulletsLoaded;
            }
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            s.Write(LoadedBulletsCount);
        }

        /// <summary>
        /// The muzzle-flash system is built on first use and reused afterwards.
        /// </summary>
        public override void PlayParticle(Player player)
        {
            if (_particleSystem == null)
            {
                SetupParticleSystem(player);
            }

            _particleSystem.Play();
        }

        public override bool IsFireArm()
        {
            return true;
        }

       

        public override void ReleaseProjectile(Player player, Ray ray, float drawTime)
        {
            // drawTime is ignored, and the shot always uses the facet's fixed speed.
            float projectileSpeed = FireArmFacet.ProjectileSpeed;
            ProjectileHandler.Launch(ray, player, this.FireArmFacet, projectileSpeed);
        }

        public override void Reload(Player player)
        {
            player.ToggleAnimation("Reload", true);
            AudioReference reloadSound = this.FireArmFacet.ReloadSound; 
			player.World.SimulateSound(player.Position, reloadSound.AudioStrength, player);
			CSingleton<CAudioManager>.Instance.PlaySound(reloadSound.RandomClip, player.Position, ESoundType.ImpactSound, 1f, "Player");
            
            WuReloadGun.Fire(player);
        }

        /// <summary>
        /// Returns true only when at least BulletsPerShot rounds are loaded. Otherwise it starts a
        /// reload if backup ammo exists and returns false either way. With BulletsPerShot 2 and 1
        /// round loaded, the shot is refused and a reload begins.
        /// </summary>
        public bool IsAmmoOk(Player player, bool showWarning)
        {
            bool isCatalogItem = (this._weaponItem.Flags & ItemFlags.Mask_CatalogObject) != ItemFlags.None;
            bool AmmoInHotBarOk = LoadedBulletsCount == 0 || LoadedBulletsCount < this.Facet.BulletsPerShot;
            if (AmmoInHotBarOk)
            {
                //if has backup ammo (in hotbar or inventory)
                if (player.HasEnoughAmmoInInventory(Entity) || player.HasCubeAmmoInHotbar(Entity) || isCatalogItem)
                {
                    Reload(player);
                }
                else if (player.IsLocal && showWarning)
                {
                    ylands.gui.g.ShowWarning(g.LangManager.GetTextValue("character.shooting.outofammo"));
                }

                return false;
            }

            return true;
        }

        public override void Shoot(Player player, Ray[] rays, float tDrawEnd = 0f)
        {
            // WuReloadGun.Apply clears this flag, so a gun in the middle of a reload cannot fire.
            if (!player.IsReadyToShoot) return;
         

            if (!IsAmmoOk(player, false)) return;

            // A shot fires when no cooldown is running or the last cooldown has elapsed. Calls
            // made inside the cooldown fire nothing but still reach the last-bullet check below.
            if (_firerateTimer.HasExpired() || !_firerateTimer.IsRunning())
            {
                AudioReference shotsound =  this.Facet.ShotSound;
                player.World.SimulateSound(player.Position, shotsound.AudioStrength, player);
	            CSingleton<CAudioManager>.Instance.PlaySound(shotsound.RandomClip, player.Position, ESoundType.ImpactSound, 1f, "Player");
                player.ToggleAnimation("Shoot", true);
                
                foreach (var ray in rays)
                {
                    // Only the master sends the projectile event, addressed to everyone except the
                    // owner and controller. This call still releases its own projectiles further
                    // down.
                    if(g.IsMaster &&  this.Facet.SpawnProjectile)
                    {
                      
                        var evt = new EvtShootProjectile()
                        {
                            Origin = ray.origin,
                            Direction = ray.direction,
                            Speed = FireArmFacet.ProjectileSpeed 
                        };
                        evt.Send(player.BoltScript, Bolt.EntityTargets.EveryoneExceptOwnerAndController);
                    }
                }

                // Deducted once per call, not once per ray.
                LoadedBulletsCount -= this.Facet.BulletsPerShot;
                if(this.Facet.IsUsingFirearmCrosshair)
                {
                     PlayParticle(player);
                }
                
                if (this.Facet.SpawnProjectile)
                {
                    foreach (var ray in rays)
                    {
                        ReleaseProjectile(player, ray, tDrawEnd);
                    }
                }
                else
                {
                    Hitscan(player, rays);
                }

                RestWeapon(player);

                if (player.IsLocal)
                {
                    CSingleton<CCameraManager>.Instance.activeCamera.StartCrosshairShrinkCoroutine(0.05f);
                    CSingleton<CCameraManager>.Instance.activeCamera.StartRecoilCoroutine(FireArmFacet.Recoil);
                }

                // Stopping here and starting again below gives each shot a fresh cooldown. With
                // Firerate 4, the next shot is allowed 0.25 s later.
                _firerateTimer.Stop();
            }

            if (!_firerateTimer.IsRunning())
            {
                _firerateTimer.Start(1.0f/ FireArmFacet.Firerate);
            }

            AnimationPlayed = false;

            //check for last bullet
            bool isCatalogItem = (this._weaponItem.Flags & ItemFlags.Mask_CatalogObject) != ItemFlags.None;
            CheckLastBullet(isCatalogItem, player);
        }

        /// <summary>
        /// Reloads automatically only when the magazine is exactly empty. A magazine holding fewer
        /// than BulletsPerShot rounds is left for IsAmmoOk to reload on the next trigger pull.
        /// </summary>
        private void CheckLastBullet(bool isCatalogItem, Player player)
        {
            if (LoadedBulletsCount == 0)
            {
                bool AmmoInHotBarOk = LoadedBulletsCount == 0 || LoadedBulletsCount < this.Facet.BulletsPerShot;
                if (AmmoInHotBarOk)
                {
                    if (player.HasEnoughAmmoInInventory(Entity) || player.HasCubeAmmoInHotbar(Entity) || isCatalogItem)
                    {
                        Reload(player);
                    }
                }
            }

            
        }

       public FirearmFacet FireArmFacet { get; set; }

        /// <summary>
        /// Loads the GunShot prefab and parents it to the shooter's active weapon barrel. It gets
        /// unit scale and no rotation relative to the barrel, and sits 0.2 units ahead along the
        /// barrel's local Z.
        /// </summary>
        private void SetupParticleSystem(Player player)
        {
            GameObject resource = AssetManager.Instance.Load<GameObject>("Prefabs/Particles/GunShot");
            GameObject instance = UnityEngine.Object.Instantiate(resource);
            _particleSystem = instance.GetComponent<ParticleSystem>();
            instance.transform.SetParent(player.ActiveWeaponBarrel);
            instance.transform.localScale = Vector3.one;
            instance.transform.localRotation = Quaternion.identity;
            instance.transform.localPosition = new Vector3(0f, 0f, 0.2f);
        }

      
        public override string GetAmmoText(string totalAmmoCount)
        {
            // With 5 rounds loaded and "30" passed in, this returns "5/30".
            return LoadedBulletsCount + "/" + totalAmmoCount;
        }

        public override RangedWeaponFacet Facet { get { return FireArmFacet; }  }

       /// <summary>
       /// Shoot already took the ammo from LoadedBulletsCount. Resting therefore only reports the
       /// release and stops the item animation when the facet names one.
       /// </summary>
       public override void RestWeapon(Player player)
        {
            player.Callbacks.OnRangedRelease(this);
            if(this.Facet.ItemAnimation != String.Empty)
            {
               player.ToggleActiveItemAnimation(this.Facet.ItemAnimation, false); 
            }
            
        }

        public override void SetCrossHair(bool aiming = false)
        {
            // Guns without the firearm-crosshair flag use the bow sprite at 20x10, and the rest
            // use 15x10. The spread is computed the same way as in BowModule.
            var crosshair = Base.Assets.AssetManager.Instance.Load<Sprite>(Facet.IsUsingFirearmCrosshair ? FIREARM_CROSSHAIR: BOW_CROSSHAIR );
     
            Vector2 size = new Vector2(15,10);
            if(!Facet.IsUsingFirearmCrosshair)
                size = new Vector2(20,10);

            float reticleSpreadMultiplier = Mathf.Lerp(5f, 30f, Mathf.InverseLerp(0f,1f ,Facet.Accuracy));
            ylands.gui.g.YCanvasGUI.ShowCrosshair(true, crosshair, aiming ? 5f : reticleSpreadMultiplier , size );
        }
    }
}
