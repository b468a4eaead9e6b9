/*
 * Runs a player-controlled cannon machine. Aim angles, loaded ammo and the preparing and reloading
 * flags live in the entity's property buffer, so the master writes them and clients react through
 * ClientOnPropertiesChanged. A primary tap fires when ammo is loaded and otherwise starts a
 * reload, which sets the reloading flag and plays sound and animation. After the facet's
 * ReloadTime, a transient callback consumes one ammo item and loads one round. Scene transforms
 * and particles come from a CannonData component looked up in OnGoAttached, and tuning values and
 * sounds come from the CannonFacet.
 */
using UnityEngine;
using UdpKit;
using g = ylands.g;
using ylands.persistence;

namespace ylands
{
    public class Cannon : Machine
    {
        /// <summary>
        /// Slot indices are relative to this module's buffer offset; _COUNT (5) is the number of
        /// slots reserved in OnAttach and reported by CannonFacet.ReservedPropertyCount.
        /// </summary>
        public enum Properties
        {
            _BEGIN = 0,
            ROTATION_X = _BEGIN + 0,
            ROTATION_Y = _BEGIN + 1,
            LOADED_AMMO_COUNT = _BEGIN + 2,
            IS_PREPARING_TO_SHOOT = _BEGIN + 3,
            IS_RELOADING = _BEGIN + 4,
            _END,
            _COUNT = _END - _BEGIN
        }

        public GameObject Match { get; set; }

        public Player LastControllingPlayer { get; set; }

        AudioSource _ignitedAudioSource;

        AudioSource _shotAudioSource;

        AudioSource _reloadAudioSource;

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
        }

        /// <summary>
        /// Each slot is stored as a float; the bool properties below write true as 1 and read any
        /// positive value as true.
        /// </summary>
        public float LoadedAmmoCount
        {
            get { return GetProperty((int)Properties.LOADED_AMMO_COUNT); }

            set { SetProperty((int)Properties.LOADED_AMMO_COUNT, value); }
        }

        public bool IsPreparingToShoot
        {
            get { return GetProperty((int)Properties.IS_PREPARING_TO_SHOOT) > 0; }

            set { SetProperty((int)Properties.IS_PREPARING_TO_SHOOT,
                              value ? 1.0f : 0.0f); }
        }

        public bool IsReloading
        {
            get { return GetProperty((int)Properties.IS_RELOADING) > 0; }

            set { SetProperty((int)Properties.IS_RELOADING,
                              value ? 1.0f : 0.0f); }
        }


        public Animator Animator { get; private set; }

        public Transform BarrelEnd
        {
            get
            {
                return _data.BarrelEnd;
            }
        }
        
        public override bool ShowProgressBar
        {
            get { return false; }
        }

        CannonData _data;

        public override void OnGoAttached()
        {
            base.OnGoAttached();

            _data = Entity.GO.GetComponent<CannonData>();
            // Without CannonData the method returns early, leaving Animator unset and _data null
            // for the rotation, camera and effect methods that read it.
            if (_data == null)
            {
                Debug.LogError("CannonData script not found. Did you forget to assign it?");
                return;
            }

            Animator = Entity.GO.GetComponent<Animator>();
        }

        /// <summary>
        /// Static, so one delegate serves every cannon, and the Callback hands the cannon in as its
        /// argument. It runs after ReloadTime: it ends the animation, restores the hotbar item and
        /// takes one ammo item unless the player has the CATALOGUE skill. It then loads one round
        /// and flushes the changed properties.
        /// </summary>
        static readonly System.Action<object> StopReloading = _self =>
        {
            Cannon itself = (Cannon)_self;

            itself.ControllingPlayer.ToggleAnimation("UseLow", false);
            itself.ControllingPlayer.SetActiveItem(itself.ControllingPlayer.GetActiveHotbarSlot().Item);

            if (!itself.ControllingPlayer.HasPassiveSkill(PlayerAttribute.CATALOGUE))
            {
                Item ammoItem = itself.ControllingPlayer.GetAmmoItem(itself.Entity);
                ammoItem.Count--;
            }

            itself.IsReloading = false;

            itself.LoadedAmmoCount++;

            ylands.Entity.FlushPropertyChanges(itself.Entity);

            global::CSingleton<gui.YGUIIneractionHintManager>.Instance.ForceRefresh();
        };

        public override void Reload()
        {
            // A reload only starts with an empty barrel and no reload in progress, so each cycle
            // takes LoadedAmmoCount from 0 to 1.
            if (LoadedAmmoCount == 0 && !IsReloading)
            {
                if (ControllingPlayer.HasPassiveSkill(PlayerAttribute.CATALOGUE))
                {
                    DoReload();
                    return;
                }

                Item ammoItem = ControllingPlayer.GetAmmoItem(Entity);
                if (ammoItem == null)
                {
                    // Only the local player is shown the out-of-ammo warning; elsewhere the call
                    // just returns.
                    if (ControllingPlayer.IsLocal)
                    {
                        gui.g.ShowWarning(ylands.g.LangManager.GetTextValue("character.shooting.outofammo", false));
                    }
                    return;
                }

                DoReload();
            }
        }

        void DoReload()
        {
            // IsReloading blocks the primary action and leaving the cannon until StopReloading
            // clears it, and the change is flushed right away.
            IsReloading = true;
            ylands.Entity.FlushPropertyChanges(Entity);

            AudioReference reloadSound = ((CannonFacet)Facet).ReloadSound;
            if (reloadSound.IsValid)
            {
                _reloadAudioSource = CAudioManager.PlayClipAtPoint(reloadSound.RandomClip, Entity.Transform.position, 1f, true);
                _reloadAudioSource.gameObject.transform.parent = Entity.Transform;
            }

            // The held item is cleared for the reload animation; StopReloading puts the active
            // hotbar item back.
            ControllingPlayer.SetActiveItem(null);
            ControllingPlayer.ToggleAnimation("UseLow", true);

            World.AddTransientCallback(((CannonFacet)Facet).ReloadTime, new global::Callback(StopReloading, this));
        }

        public override void PrimaryButtonTap()
        {
            if (LoadedAmmoCount > 0)
            {
                CmdLightCannon.Fire(this);

                return;
            }
            
            Reload();
        }
        
        public override bool HasPrimaryAction()
        {
            if (IsPreparingToShoot || IsReloading)
            {
                return false;
            }

            return true;
        }

        public override bool PrimaryActionHold()
        {
            return false;
        }
        
        public override string GetPrimaryActionHint()
        {
            if (LoadedAmmoCount > 0)
            {
                return "machines.cannon.fire";
            }

            if (!IsReloading)
            {
                return "interactionHint.shooting.reload";
            }

            // Empty while a reload runs with nothing loaded.
            return string.Empty;
        }

        public override string GetSecondaryActionHint()
        {
            return "machines.cannon.exit";
        }

        public override Transform GetCameraPositionTransform(bool forceThirdPerson = false)
        {
            // forceThirdPerson always yields the rotation camera, whatever FpsMode is.
            if (forceThirdPerson)
            {
                return _data.RotationCameraPosition;
            }

            return FpsMode ? _data.FPSCameraPosition : _data.RotationCameraPosition;
        }

        public override bool CanReleaseControls()
        {
            return !IsReloading;
        }

        public override void HandleInput(MovementInstructions instructions, float dt, bool firstTime)
        {
            // Only the master applies aim input. Clients pick up the resulting rotation properties
            // in ClientOnPropertiesChanged.
            if (g.IsMaster)
            {
                SetRotation(instructions.CameraPitch_eulerX, instructions.CameraYaw_eulerY);

                UpdateCannonRotation();
            }
        }

        #region Networking
        public override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
        {
            // Bit positions within this module's own slots.
            uint rotationXFlag = 1u << (int)Properties.ROTATION_X;
            uint rotationYFlag = 1u << (int)Properties.ROTATION_Y;

            // The changed flags cover the whole entity, so they are shifted down by this module's
            // offset and cut to 32 bits before bits 0 and 1 are tested. For example, with offset
            // 6, a change to entity bit 7 becomes bit 1 and triggers the Y rotation update.
            uint propertyChangesValue = (uint)((changedPropertyFlags >> _propertyBufferOffset));

            if ((rotationXFlag & propertyChangesValue) != 0 ||
                (rotationYFlag & propertyChangesValue) != 0)
            {
                UpdateCannonRotation();
            }
        }

        public void UpdateCannonRotation()
        {
            // Only the pitch of RotX and the yaw of RotY are replaced, in world space; their other
            // Euler components are kept.
            _data.RotX.rotation = Quaternion.Euler(XAngle, _data.RotX.rotation.eulerAngles.y, _data.RotX.rotation.eulerAngles.z);
            _data.RotY.rotation = Quaternion.Euler(_data.RotY.rotation.eulerAngles.x, YAngle, _data.RotY.rotation.eulerAngles.z);
        }
        #endregion

        #region INTERACT
        public bool IsInWater()
        {
            Voxel vox = null;
            // Water is judged at RotY's position, not at the entity origin.
            CUnitTool.GetVoxel(World.Engine, out vox, _data.RotY.position);
            return CUnitTool.IsWater(vox);
        }

        /// <summary>
        /// Checks if player can control entity now: the cannon must not be in water.
        /// </summary>
        /// <returns><c>true</c> if this instance can control right now; otherwise, <c>false</c>.</returns>
        /// <param name="player">Player.</param>
        public override bool CanControlMachineNow(Player player)
        {
            if (IsInWater())
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Action Button
        public override bool ShowReticle
        {
            get { return true; }
        }

        public override YAction SelectAction(Player player)
        {
            return ControlMachineAction.Instance;
        }
        #endregion

        #region Serialization
        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            // Version 1 stored the count as a ushort, and version 2 and later store it as a float;
            // any other version leaves LoadedAmmoCount unchanged.
            const int FormatVersion50 = 1;

            if (selfFormatVersion == FormatVersion50)
            {
                LoadedAmmoCount = s.ReadUShort();
            }
            else if (selfFormatVersion >= BinaryFormatVersion)
            {
                LoadedAmmoCount = s.ReadFloat();
            }
        }

        const int BinaryFormatVersion = 2;

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            // Always writes the float form that version 2 reads.
            s.Write(LoadedAmmoCount);
        }
        #endregion

        public override Transform GetControlledPivotXTransform()
        {
            return _data.RotXPivot;
        }

        public override Transform GetControlledPivotYTransform()
        {
            return _data.RotYPivot;
        }

        public void PlayCombustionEffects()
        {
            PlayCombustionParticles();
            PlayCombustionSounds();
        }

        public void StopCombustionEffects()
        {
            StopCombustionParticles();
            StopCombustionSounds();
        }

        public void PlayFireEffects()
        {
            PlayFireParticles();
            PlayFireSounds();
        }

        void PlayFireParticles()
        {
            foreach (var item in _data.ShotParticles)
            {
                item.Play();
            }
        }

        void PlayFireSounds()
        {
            // Shot and ignition sounds are parented to the entity so they move with it. Each play
            // overwrites the stored source, and only the ignition source has a stop method.
            AudioReference shotSound = ((CannonFacet)Facet).ShotSound;
            if (shotSound.IsValid)
            {
                _shotAudioSource = CAudioManager.PlayClipAtPoint(shotSound.RandomClip, Entity.Transform.position, 1f, true);
                _shotAudioSource.gameObject.transform.parent = Entity.Transform;
            }

        }

        void PlayCombustionParticles()
        {
            if (_data.SparklerParticle)
            {
                _data.SparklerParticle.Play();
            }
        }

        void PlayCombustionSounds()
        {
            AudioReference ignitedSound = ((CannonFacet)Facet).IgnitedSound;
            if (ignitedSound.IsValid)
            {
                _ignitedAudioSource = CAudioManager.PlayClipAtPoint(ignitedSound.RandomClip, Entity.Transform.position, 1f, true);
                _ignitedAudioSource.gameObject.transform.parent = Entity.Transform;
            }
        }

        void StopCombustionParticles()
        {
            // Unity's object-to-bool check skips a missing sparkler, and Stop is called only while
            // it is still playing.
            if (_data.SparklerParticle && _data.SparklerParticle.isPlaying)
            {
                _data.SparklerParticle.Stop();
            }
        }

        void StopCombustionSounds()
        {
            if (_ignitedAudioSource && _ignitedAudioSource.isPlaying)
            {
                _ignitedAudioSource.Stop();
            }
        }
    }
}
