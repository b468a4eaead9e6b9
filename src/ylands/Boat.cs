/*
 * Models a boat entity that keeps per-kind counts of the ship parts on its surface, picks its
 * script type from the prototype's boat type and persists an anchored flag. OnGOAssigned builds
 * count dictionaries set to zero. OnEntityAddedOnSurface and RemoveStoredObject raise and lower
 * the counts, and StoreEntity reads them to replace a unique part already aboard. Entering or
 * leaving control updates nearby players through CheckPlayers, and BoatController calls
 * ExchangeForShipWreck after sinking the boat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands.persistence;

namespace ylands {
    public class Boat : Vehicle {
        public PassiveTimer RandomRollTimer = new PassiveTimer();
        public PassiveTimer RandomPitchTimer = new PassiveTimer();
        public float ElapsedRollTime;
        public float InitRoll;

        public float ElapsedPitchTime;
        public float InitPitch;
        public float LastPitchOffset;
        public float LastRollOffset;
        public float LastRollTime;
        public float LastPitchTime;
        public float ElapsedInertiaTime = 0;


        public float WavePitchOffset;

        public bool RefreshPitch = false;

        public PassiveTimer AccelerationTimer = new PassiveTimer();
        
        public float ElapsedAccelerationTime = 0;
        public float TargetSpeed;
        public float InitAccelerationSpeed;
        public float AccelerationEndTime;

        /// <summary>
        /// Starts as an empty delegate, so BoatController.ProcessInput can invoke it on every
        /// sail-level change without a null check.
        /// </summary>
        public Action OnSailSpeedChange = () => { };

        private GameObject _paddle;
            
        /// <summary>
        /// For each part kind the prototype lists, how many such parts sit on the surface now. The
        /// counts start at zero in OnGOAssigned, rise in OnEntityAddedOnSurface and fall in
        /// RemoveStoredObject. SuggestedParts keeps the same rules for the suggested kinds.
        /// </summary>
        public Dictionary<BoatPrototype.Boat_Part, ushort> MandatoryParts;
        public Dictionary<BoatPrototype.Boat_Part, ushort> SuggestedParts;
        private ShipScriptAspect _aspect;

        protected Entity _helm;

        /// <summary>
        /// DeserializeBoat writes this field directly, so loading does not push the value to the
        /// aspect; only the property setter does that.
        /// </summary>
        private bool _isAnchored;
        public bool IsAnchored {
            get => _isAnchored;
            set {
                _isAnchored = value;
                if (_aspect != null) {
                    _aspect.SynchronizeGO(this);
                }
            }
        }

        public void SetHelm(Entity helm) {
            _helm = helm;
        }

        /// <summary>
        /// Each assignment replaces both dictionaries with zero counts for every listed kind. A
        /// kind listed twice in one prototype list would make Add throw.
        /// </summary>
        protected override void OnGOAssigned() {
            MandatoryParts = new Dictionary<BoatPrototype.Boat_Part, ushort>();
            foreach (var part in Prototype.MandatoryParts) {
                MandatoryParts.Add(part, 0);
            }
            SuggestedParts = new Dictionary<BoatPrototype.Boat_Part, ushort>();
            foreach (var part in Prototype.SuggestedParts) {
                SuggestedParts.Add(part, 0);
            }
            
            base.OnGOAssigned();
            Script.UpdateHealth();
            _aspect = GO.GetComponent<ShipScriptAspect>();
        }

        /// <summary>
        /// BASIC maps to SailBoatScript and SHIP to ShipScript; RAFT and any other type get
        /// PropelledBoatScript.
        /// </summary>
        protected override Type GetAttachedScriptType() {
            switch (Prototype.BoatType) {
                case BoatPrototype.Boat_Type.BASIC:
                    return typeof(SailBoatScript);
                case BoatPrototype.Boat_Type.SHIP:
                    return typeof(ShipScript);
                case BoatPrototype.Boat_Type.RAFT:
                    return typeof(PropelledBoatScript);
                default:
                    return typeof(PropelledBoatScript);
            }
        }

        /// <summary>
        /// Prototype yields null when the base prototype is not a BoatPrototype, while Script uses
        /// a hard cast and throws if the script is not a BoatScript.
        /// </summary>
        public new BoatPrototype Prototype => base.Prototype as BoatPrototype;

        public new BoatScript Script => (BoatScript) _script;

        protected override DeserializerArray GetDeserializers() {
            return DeserializerContainer<Boat>.Value;
        }

        [BinaryDeserializerSinceVersion(0)]
        private static void DeserializeBoat(Entity a, BinaryDeserializer bu, ObjectReadContext context) {
            DeserializeVehicle(a, bu, context);
            // Data written before format 44 carries no anchored flag, so the boat loads
            // unanchored. Newer data reads the flag right after the vehicle fields, matching the
            // write order in SerializeToBinaryImpl.
            if (context.FormatVersion < 44) return;
            var boat = a as Boat;
            boat._isAnchored = bu.ReadBool();
        }
        
        protected override void SerializeToBinaryImpl(BinarySerializer bu, ObjectWriteContext context) {
            base.SerializeToBinaryImpl(bu, context);
            bu.Write(_isAnchored);
        }

        public override MovementFlag HandleMovement(FrameInput input, IDiscreteControls discreteControls) {
            if (VehicleControls == null) {
                Script.UpdateVehicleControls();
            }
            return VehicleControls.InputToMovementFlags(input, discreteControls);
        }

        public void SetPaddle(GameObject paddle) {
            _paddle = paddle;
        }

        /// <summary>
        /// A ship part of a unique kind whose count is already above zero replaces the one aboard.
        /// The first surface object of that kind is disintegrated, and the break limits this to one
        /// object. Example: with a MandatoryParts count of 1, the old part goes, then the new one
        /// is stored and the script is told.
        /// </summary>
        public override void StoreEntity(Entity entityToStore) {
            ShipPartModule part = entityToStore.GetModule<ShipPartModule>();
            //Remove old parts
            if (part != null && part.Facet.BoatPart.IsUnique() && PartAlreadyExists(part.Facet.BoatPart)) {
                for (int i = 0; i < ObjectsOnSurface.Count; i++) {
                    ShipPartModule otherPart = ObjectsOnSurface[i].GetModule<ShipPartModule>();
                    if (otherPart != null && otherPart.Facet.BoatPart == part.Facet.BoatPart) {
                        ObjectsOnSurface[i].UDisintegrate(this);
                        break;
                    }
                }
            }
            
            base.StoreEntity(entityToStore);
            Script.OnEntityStored(entityToStore);
        }

        /// <summary>
        /// A kind that appears in neither dictionary always gives false, so StoreEntity never
        /// replaces parts of such kinds.
        /// </summary>
        private bool PartAlreadyExists(BoatPrototype.Boat_Part part) {
            return (MandatoryParts.ContainsKey(part) && MandatoryParts[part] > 0) ||
                   (SuggestedParts.ContainsKey(part) && SuggestedParts[part] > 0);
        }

        protected override void HandleDamageTaken(DamageInstance damage) {
            base.HandleDamageTaken(damage);
            if (Script != null) {
                Script.UpdateHealth();
            }
        }

        /// <summary>
        /// Left empty, so zero HP does not run base death handling here;
        /// BoatController.UpdateBoatPhysics sees HP of 0 and starts the sinking instead.
        /// </summary>
        protected override void HandleDeath(DamageInstance fatalDamageInstance) {
        }
        
        public void ExchangeForShipWreck() {
            Yuid boatSpawner = Uid;
            // The wreck is built from the chain's first link at the boat's pose and visual
            // variant. It keeps a custom name when NameTr differs from NameOrigin, and it is
            // spawned falling only after the boat's game object and world entry are removed.
            if (Prototype.CorpseChain != null) {
                EntityVariantDescriptor descriptor = EntityUtility.GetVariantDescriptor(this);
                Entity wreck = EntityUtility.CreateScLink(new SpawnChainBehaviorModule() {
                    VisualIndex = descriptor.PrefabIndex,
                    Link = Prototype.CorpseChain.Links[0],
                }, Transform.position, Transform.rotation);

                if (NameTr != NameOrigin) {
                    wreck.SetName(NameTr);
                }

                URemoveGO();
                RemoveFromWorld();
                g.SpawnStaticEntity(new SpawnJob(wreck) { Fall = true }, true);
            } else {
                URemoveGO();
                RemoveFromWorld();
            }
        }

        /// <summary>
        /// Leaving destroys any paddle and ends movement; entering reports missing parts.
        /// CheckPlayers runs in both cases, before the base setup.
        /// </summary>
        protected override void SetupLocal(Player player, bool enter) {
            if (!enter) {
                if (_paddle != null) {
                    UnityEngine.Object.Destroy(_paddle);
                }
                OnMoveEnd();
                
            } else {
                NotifyAboutMissingParts();
            }

            CheckPlayers(enter);
            base.SetupLocal(player, enter);
        }

        /// <summary>
        /// Scans a 10-unit sphere for entity scripts. It skips the boat itself, non-players and the
        /// controlling player. On enter it anchors each other player to this boat's Uid; on exit it
        /// clears their anchor with Yuid.Empty.
        /// </summary>
        private void CheckPlayers(bool enter) {
            var players = Physics.OverlapSphere(Transform.position, 10, g.Constant.MaskAllStaticInteractive | g.Constant.MaskUnits);
            foreach (var player in players) {
                // A sitting player's collider is a child of its character (its controller is off).
                var script = player.GetComponentInParent<CEntityScript>();
                var entityScript = script;
                if (script != null && entityScript.Entity != this) {
                    var p = entityScript.Entity as Player;
                    if (p == null || p == ControllingPlayer) {
                        continue;
                    }
                    if (enter) {
                        CmdBoatAnchorOtherPlayers.Fire(p.Uid, Uid);
                    } else {
                        CmdBoatAnchorOtherPlayers.Fire(p.Uid, Yuid.Empty);
                    }
                }
            }
        }

        private void NotifyAboutMissingParts() {
            if (ControllingPlayer.IsLocal) {
                Script.NotifyAboutMissingParts();    
            }
        }
        
        /// <summary>
        /// The script forgets the object first. If the base removal succeeds, the part counts stay
        /// unchanged. Otherwise the part's kind is decremented in both dictionaries and its storage
        /// is cleared. Both paths return true.
        /// </summary>
        public override bool RemoveStoredObject(Entity ownedObject) {
            Script.RemoveEntityFromSurface(ownedObject);
            if (base.RemoveStoredObject(ownedObject)) {
                return true;
            }
            ShipPartModule part = ownedObject.GetModule<ShipPartModule>();
            if (part != null) {
                RemoveFromDict(MandatoryParts, part);
                RemoveFromDict(SuggestedParts, part);
            }
            ownedObject._storage = null;
            return true;
        }

        private void RemoveFromDict(Dictionary<BoatPrototype.Boat_Part, ushort> dict, ShipPartModule part) {
            // Decrements only a count above zero, so the ushort never wraps on a removal that has
            // no matching addition.
            if (dict.ContainsKey(part.Facet.BoatPart) && dict[part.Facet.BoatPart] > 0) {
                dict[part.Facet.BoatPart]--;
                dict[part.Facet.BoatPart] = (ushort) Mathf.Max(0, dict[part.Facet.BoatPart]);
            }
        }

        /// <summary>
        /// A part raises its kind's count in whichever dictionary lists that kind; a steering wheel
        /// also becomes the helm.
        /// </summary>
        public override void OnEntityAddedOnSurface(Entity entity) {
            base.OnEntityAddedOnSurface(entity);
            ShipPartModule part = entity.GetModule<ShipPartModule>();
            if (part == null) {
                return;
            }

            IncreaseCountInDictionary(MandatoryParts, part);
            IncreaseCountInDictionary(SuggestedParts, part);
            
            if (part.Facet.BoatPart == BoatPrototype.Boat_Part.STEERING_WHEEL) {
                SetHelm(entity);
            }
        }

        private void IncreaseCountInDictionary(Dictionary<BoatPrototype.Boat_Part, ushort> dict, ShipPartModule mod) {
            // Walks a copy of the keys because the loop writes into the dictionary.
            List<BoatPrototype.Boat_Part> keys = new List<BoatPrototype.Boat_Part>(dict.Keys);
            foreach (BoatPrototype.Boat_Part key in keys) {
                if (mod.Facet.BoatPart == key) {
                    dict[key]++;
                }
            }
        }        

        /// <summary>
        /// Null until a steering wheel has been added on the surface.
        /// </summary>
        public ShipPartModule Helm => _helm != null ? _helm.GetModule<ShipPartModule>() : null;
    }
}
