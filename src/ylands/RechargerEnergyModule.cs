/*
 * Runs a charging station as an energy network node. The Designation creates and configures the
 * module from prototype data. SettleFlow compares input power with PowerThreshold to switch the
 * station on or off. While it is on and not ready, a cooldown callback runs; when it fires, the
 * master broadcasts readiness. That arrives through HandleEvent("Charged") at HandleCharged, after
 * which SelectAction offers RechargeAction. Using the station discharges it and restarts the
 * cooldown. Sounds go to replicas through PlaySoundLocal, and cylinder and LCD motion is driven
 * through RechargerScript.
 */
using Bolt;
using System;
using UnityEngine;

namespace ylands
{
    public class RechargerEnergyModule : InOutEnergyNode
    {
        [EditorDisplayName("Charger")]
        public class Designation : EntityEnergyNetworkNodeDesignation
        {
            public float PowerThreshold;
            [Editor(Name = "Seconds for cooldown before using")]
            public float CooldownSeconds;
            public float Range;

            public override void SetupInstance(Entity newObject)
            {
                var chargerModule = new RechargerEnergyModule();
                InitializeModule(chargerModule);
                newObject.AddModuleUnchecked(chargerModule);
            }

            /// <summary>
            /// Links the module to this designation. An off station starts by asking the network
            /// for PowerThreshold.
            /// </summary>
            public void InitializeModule(RechargerEnergyModule module)
            {
                module._designation = this;
                module.Initialize(1, 0, 0);
                module.EnergyNeeded = PowerThreshold;
            }
        }

        /// <summary>
        /// A sound event sent to replicas. The enum values are used as sound asset IDs. Execute
        /// stops the station's previous sound before it plays the new one, so each station keeps at
        /// most one tracked sound.
        /// </summary>
        private class PlaySoundLocal : GlobalUnreliableEvent
        {
            public enum CharginStationSoundType
            {
                Wheel = 11,
                Charged = 12
            }


            public CharginStationSoundType SoundType;

            public Vector3 Position;
            public RechargerEnergyModule Entity;

            public override void Execute(WorldData data)
            {
                var soundEffect = g.DB.GetSoundEffect(new AssetID((int)SoundType));
                if(Entity != null && Entity.CurrentlyPlayingSound != null) // stop the currently playing sound
                {
                    Entity.CurrentlyPlayingSound.Stop();
                }
                AudioSource playedSound = CAudioManager.Instance.PlaySound(soundEffect.Sound.RandomClip, Position, ESoundType.GeneralSFX, 1f, "ChargingStation", true);
                if(Entity != null)
                {
                    Entity.CurrentlyPlayingSound = playedSound;
                }
            }

            public override void Write(UdpKit.UdpPacket packet)
            {
                packet.WriteInt((int) SoundType);
                packet.WriteVector3(Position);
                // Write dereferences Entity, so every sender sets it. Read leaves Entity null when
                // the uid is not found; Execute then plays at Position without tracking the sound.
                packet.WriteYuid(Entity.Entity.Uid);
            }

            public override void Read(UdpKit.UdpPacket packet)
            {
                SoundType = (CharginStationSoundType) packet.ReadInt();
                Position = packet.ReadVector3();
                Entity entity = g.World.GetEntity(packet.ReadYuid());
                if (entity != null)
                {
                    this.Entity = entity.GetModule<RechargerEnergyModule>();
                }
            }
        }
        
        private const int BinaryFormatVersion = 0;

        private Designation _designation = null;

        private bool _isOn = false;
        /// <summary>
        /// Set by HandleCharged and cleared by HandleDischarge; it decides whether SelectAction
        /// offers RechargeAction.
        /// </summary>
        public bool IsReadyToUse = false;
        private PassiveTimer _cooldownTimer = new PassiveTimer();
        private ParticleSystem _particlesImpulse;
        private ParticleSystem _particlesReady;
        private Animator _animator;

        /// <summary>
        /// Handle of the pending cooldown callback; 0 means none is pending.
        /// </summary>
        private int _timerEndCallback = 0;
        private Transform _spherecastCenter;
        private RechargerScript Script;

        public Vector3 Center
        {
            get
            {
                // Falls back to the owner's position when the object has no "Center" child.
                return (_spherecastCenter == null ? Owner.Position: _spherecastCenter.position);    
            }
        }
        public bool IsON { get { return _isOn; } }

        public float Range { get { return _designation.Range; } }

        public RechargerEnergyModule()
        {
            
        }

        private void CancelTimer()
        {
            if (_timerEndCallback != 0)
            {
                Owner.World.CancelTransientCallback(_timerEndCallback);
                _timerEndCallback = 0;
            }
        }
        /// <summary>
        /// Cancels any pending callback, then starts a fresh cooldown only if the station is not
        /// ready. With CooldownSeconds 10, RechargerReady runs about 10 s later. A ready station
        /// keeps its readiness and gets no new countdown.
        /// </summary>
        public void RestartTimer()
        {
            if (_timerEndCallback != 0)
            {
                CancelTimer();
            }
            // After CancelTimer the handle is always 0, so in practice this only checks
            // !IsReadyToUse.
            if (_timerEndCallback == 0 && !IsReadyToUse)
            {
                _cooldownTimer.Start(_designation.CooldownSeconds);
                _timerEndCallback = Owner.World.AddTransientCallback(_designation.CooldownSeconds, new Callback(RechargerReady, true));
                if(Script != null)
                {
                    Script.ShouldRotateCylinder = IsON == true;
                    Script.ShowChargingProcess = IsON == true;
                }
            }
        }

        /// <summary>
        /// Only the master broadcasts; clients learn of readiness from the world update.
        /// </summary>
        private void RechargerReady(object ready)
        {
            if (g.IsMaster)
                WuRechargerReadyToUse.Fire(this, true);
        }

        public void SetReadyToUse(bool ReadyToUse)
        {
            if (ReadyToUse)
            {
                // The "Charged" event comes back through HandleEvent into HandleCharged, and the
                // "Discharged" event into HandleDischarge.
                this.Entity.HandleEvent("Charged", this.Entity);
            }
            else
            {
                this.Entity.HandleEvent("Discharged", this.Entity);
            }
        }
        
        /// <summary>
        /// Clearing the handle records that the cooldown callback has already fired, so CancelTimer
        /// will not cancel a spent handle.
        /// </summary>
        public void HandleCharged()
        {
            ShowReadyParticles();
            Script.ShouldRotateCylinder = false;
            Script.ShowChargingProcess = false;
            IsReadyToUse = true;
            _timerEndCallback = 0;
            
            if (g.IsMaster)
            {
                var soundDescription = new PlaySoundLocal
                {
                    Position = Entity.GO.transform.position,
                    SoundType = PlaySoundLocal.CharginStationSoundType.Charged,
                    Entity = this
                };
                soundDescription.Send(GlobalTargets.OnlyReplicas);
            }
        }

        /// <summary>
        /// Runs on "Depleted" and "Discharged" events and, on clients, directly from the world
        /// updates. It slides the LCD back to its rest position and restarts the LCD countdown. It
        /// plays the wheel sound only while powered.
        /// </summary>
        public void HandleDischarge()
        {
            if (_particlesReady != null)
            {
                _particlesReady.Stop();
            }
            if (_animator != null)
            {
                _animator.SetBool("Station_Ready", false);
            }
            if(Script != null)
            {
                Script.ShouldRotateCylinder = IsON;
                Script.BackToLCDPostion();
                Script.ShowChargingProcess = true;
            }
            IsReadyToUse = false;

            if (IsON && g.IsMaster)
            {
                var soundDescription = new PlaySoundLocal
                {
                    Position = Entity.GO.transform.position,
                    SoundType = PlaySoundLocal.CharginStationSoundType.Wheel,
                    Entity = this
                };
                soundDescription.Send(GlobalTargets.OnlyReplicas);
            }
        }

        public override bool HandleEvent(string type, object data)
        {

            // A type matches at most one branch, and the base handler always receives the event as
            // well.
            if (type == "Charged")
            {
                HandleCharged();
            }
            
            if(type == "Depleted" || type == "Discharged")
            {
                HandleDischarge();
            }

            return base.HandleEvent(type, data);
        }

        public void ShowImpuls()
        {
            if (_particlesImpulse != null)
            {
                _particlesImpulse.Play();
            }
        }

        public void ShowReadyParticles()
        {
            if (_particlesReady != null)
            {
                _particlesReady.Play();
            }
        }

        /// <summary>
        /// With SkipSideEffects nothing changes, so the closing on/off check finds no change. While
        /// powered, every settle sends the wheel sound and calls RestartTimer, so a pending
        /// cooldown begins again from the full CooldownSeconds.
        /// </summary>
        public override void SettleFlow(EnergyNetworkFlowContext context)
        {
            bool wasOn = _isOn;
            bool wasReady = IsReadyToUse;
            if (!context.SkipSideEffects)
            {
                // With a PowerThreshold of 50, an input of exactly 50 turns the station on and
                // 49.9 turns it off.
                if (GetInputPort(0).Power >= _designation.PowerThreshold)
                {
                    // On
                    _isOn = true;
                    if(g.IsMaster && Entity.GO != null)
                    {
                        var soundDescription = new PlaySoundLocal
                        {
                            Position = Entity.GO.transform.position,
                            SoundType = PlaySoundLocal.CharginStationSoundType.Wheel,
                            Entity = this
                        };
                        soundDescription.Send(GlobalTargets.OnlyReplicas);
                    }
                    RestartTimer();
                }
                else
                {
                    _isOn = false;
                    if (g.IsMaster)
                    {
                        // Broadcasting "not ready" leads through SetReadyToUse to HandleDischarge,
                        // which resets readiness and the visuals.
                        WuRechargerReadyToUse.Fire(this, false);
                    }
                    CancelTimer();

                    if(CurrentlyPlayingSound != null)
                    {
                        CurrentlyPlayingSound.Stop();
                    }

                    // Readiness is read as it was before the world update above reset it.
                    if (g.IsMaster && wasReady)
                    {
                        var soundDescription = new PlaySoundLocal
                        {
                            Position = Entity.GO.transform.position,
                            SoundType = PlaySoundLocal.CharginStationSoundType.Charged,
                            Entity = this
                        };
                        soundDescription.Send(GlobalTargets.OnlyReplicas);
                    }

                    if(Script != null)
                    {
                        Script.ShouldRotateCylinder = false;
                        Script.ShowChargingProcess = false;
                    }
                }
            }

            // Energy accounting changes only when the on state flips.
            if (_isOn != wasOn)
            {
                SynchronizeGameObjectState();
            }
        }

        /// <summary>
        /// Swaps the demand: when on, the station reports PowerThreshold as used and needs 0; when
        /// off, the reverse. It does nothing without a game object, which is why OnGoAttached calls
        /// it again.
        /// </summary>
        private void SynchronizeGameObjectState()
        {
            if (Owner.GO)
            {
                if (_isOn)
                {
                    EnergyUsed = _designation.PowerThreshold;
                    EnergyNeeded = 0;
                }
                else
                {
                    EnergyNeeded = _designation.PowerThreshold;
                    EnergyUsed = 0;
                }
            }
        }

        public override YAction SelectAction(Player player)
        {
            if (IsReadyToUse)
            {
                return RechargeAction.Instance;
            }
            return null;
        }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);

            // A module built without Designation.SetupInstance has no designation yet, so it takes
            // the one from its prototype.
            if (_designation == null)
            {
                Owner.Prototype.GetFacet<RechargerEnergyModule.Designation>().InitializeModule(this);
            }
        }

        /// <summary>
        /// The prefab must contain "ChargingStation_Impulse", "ChargingStation_Ready",
        /// "Root/Cylinder", "Root/LCD" and "Root/LCDMaxPosition". Transform.Find returns null for a
        /// missing child, and the GetComponent or position access that follows would then throw.
        /// </summary>
        public override void OnGoAttached()
        {
            base.OnGoAttached();
            this._spherecastCenter = this.Owner.GO.transform.Find("Center");
            Script = Owner.GO.AddMissingComponent<RechargerScript>();
            Script.RechargerEnergy = this;
            SynchronizeGameObjectState();
            _particlesImpulse = this.Entity.GO.transform.Find("ChargingStation_Impulse").GetComponent<ParticleSystem>();
            _particlesReady = this.Entity.GO.transform.Find("ChargingStation_Ready").GetComponent<ParticleSystem>();
            _animator = this.Entity.GO.GetComponent<Animator>();
            Script.CylinderToRotate = this.Entity.GO.transform.Find("Root/Cylinder");
            // The LCDDisplay setter records the LCD's current position as its rest position, so
            // the LCD must still be at rest when this runs.
            Script.LCDDisplay = this.Entity.GO.transform.Find("Root/LCD");
            Script.SecondTillRecharge = _designation.CooldownSeconds;
            Script.LCDMaxPosition =  this.Entity.GO.transform.Find("Root/LCDMaxPosition").position;
        }

        /// <summary>
        /// Stops the tracked sound before the object goes away, so it does not keep playing.
        /// </summary>
        public override void OnGoRemoved()
        {
            if (CurrentlyPlayingSound != null)
            {
                CurrentlyPlayingSound.Stop();
            }
            base.OnGoRemoved();
        }

        public AudioSource CurrentlyPlayingSound { get; set; }

    }
}
