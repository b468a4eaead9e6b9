/*
 * Base for units in the world. It holds timed status effects that shift attribute values, a
 * five-entry position history for movement checks, callback hooks, and death and corpse handling.
 * AddStatusEffect and RemoveStatusEffect keep the transient attribute array equal to the sum of
 * the Mods of the effects in the list. Update counts their durations down and removes expired
 * ones. On the master, death is dispatched as a world update, and clients replay it by setting the
 * Dead flag and running HandleDeath. Subclasses must join the world through AddUnitToWorld,
 * because AddToWorld throws. UnitPrototype carries the editor-set sounds, particles and corpse
 * chain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public abstract class Unit : Entity
    {
        /// <summary>
        /// Change this only through AddStatusEffect and RemoveStatusEffect, so each effect's Mod is
        /// applied once and taken away once.
        /// </summary>
        protected List<UnitStatusEffectInstance> _statusEffects;

        /// <summary>
        /// Five slots, with index 0 the newest. InitHistoryPositions must run before the update,
        /// read or movement methods, which index into it.
        /// </summary>
        private Vector3[] _positionHistory;

        /// <summary>
        /// The callbacks start as empty lambdas, so they can be invoked before anything subscribes.
        /// </summary>
        public Action<float> OnTargetSpeedChanged = (a) => { };

        public Action<DamageInstance> OnDamageTaken = (a) => { };

        public Action<Vector3, Entity> OnSoundHeard = (a, b) => { };

        public Action<Unit, string> OnAnimationEvent = (a, b) => { };

        public float TravelSpeed;

        public Vector2 FacingRelativeTravelVelocity;

        public float RelativeFacingChangeDegreesPerSecond;

        /// <summary>
        /// The array has one slot, so only a UnitAttribute that casts to 0 can be read or changed.
        /// Any other value is out of range.
        /// </summary>
        private float[] _attributesTransient = new float[1];

        public PathToFollow Path = new PathToFollow();

        public Unit()
        {
            _statusEffects = new List<UnitStatusEffectInstance> ();
            GOFactory = BoltSpawnDelegator.Instance;
        }

        public BoltEntity BoltScript { get; private set; }

        public bool IsControlled
        {
            // BoltScript is set only while a GameObject is assigned, so this property needs a GO.
            get { return BoltScript.hasControl; }
        }

        protected override void OnGOAssigned()
        {
            base.OnGOAssigned();

            BoltScript = GO.GetComponent<BoltEntity>();
        }

        protected override void OnGORemoved()
        {
            base.OnGORemoved();

            BoltScript = null;
        }

        /// <summary>
        /// Filling all five slots with one position makes the history comparisons equal until real
        /// updates arrive.
        /// </summary>
        public void InitHistoryPositions(Vector3 currentPosition)
        {
            _positionHistory = new Vector3[5];
            for (int i = 0; i < _positionHistory.Length; i++)
            {
                _positionHistory[i] = currentPosition;
            }
        }

        public void UpdateHistoryPositions(Vector3 currentPosition)
        {
            // Shifting from the back keeps each value from being overwritten before it is copied,
            // and the oldest entry falls off the end.
            for (int i = _positionHistory.Length - 1; i >= 1; i--)
            {
                _positionHistory[i] = _positionHistory[i - 1];
            }
            _positionHistory[0] = currentPosition;
        }

        /// <summary>
        /// Valid indices are 0 (latest) to 4 (oldest).
        /// </summary>
        public Vector3 GetHistoryPosition(int numberToHistory = 0)
        {
            return _positionHistory[numberToHistory];
        }

        public bool IsMoving()
        {
            // The unit counts as moving when the transform differs from the latest recorded
            // position, or the last two records differ.
            return _positionHistory[0] != Transform.position ||
                    _positionHistory[0] != _positionHistory[1];
        }

        public bool HasMoved()
        {
            // Also true when the latest record differs from the one four updates back, so a short
            // stop still reads as moved.
            return IsMoving() || _positionHistory[0] != _positionHistory[4];
        }

        public virtual bool CanTurn { get { return true; } }
        public virtual bool CanMove { get { return true; } }
        public virtual bool CanJump { get { return IsAlive; } }

        protected override void HandleDeath(DamageInstance fatalDamageInstance)
        {
            // Only the master dispatches the death. Clients run HandleDeath from
            // WuUnitDeath.UpdateClientState.
            if (g.IsMaster)
            {
                WuUnitDeath.Fire(this, fatalDamageInstance);
            }

            // A set removes duplicate sources, so each source gets a single clear update even when
            // it added several effects.
            HashSet<Yuid> effectSources = new HashSet<Yuid>();
            for (int i = (_statusEffects.Count - 1); i >= 0; i--)
            {
                effectSources.Add(_statusEffects[i].SourceEntity);
            }

            foreach (var effectSource in effectSources)
            {
                WuClearUnitStatusEffect.Fire(this, effectSource);
            }

            // Clearing the effects locally also takes their Mods back out of the attributes.
            _ClearAllStatusEffects();
        }

        protected class WuUnitDeath : EntityScopedWorldUpdateBase
        {
            DamageInstance Damage;

            public WuUnitDeath()
            {
            }

            public static void Fire(Entity entity, DamageInstance damage)
            {
                WorldUpdate.Dispatch(new WuUnitDeath()
                {
                    _entityId = entity.Uid,
                    Damage = damage
                });
            }

            public override bool UpdateClientState(ClientGameState state)
            {
                // A direct cast: an entity that is missing is skipped, but one that is not a Unit
                // would throw.
                Unit e = (Unit)g.World.GetEntity(_entityId);
                if (e != null)
                {
                    e.SetFlag(EntityFlags.Dead, true);
                    e.HandleDeath(Damage);
                }
                return false;
            }

            protected override void DoDeserialize(BinaryDeserializer d)
            {
                base.DoDeserialize(d);
                if (d.ReadBool())
                {
                    Damage = new DamageInstance();
                    d.ReadDamageInstance(Damage);
                }
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                base.DoSerialize(s);
                // A flag written before the damage lets a null Damage come back as null on
                // deserialization.
                s.Write(Damage != null);
                if (Damage != null)
                {
                    s.WriteDamageInstance(Damage);
                }
            }
        }

        protected float _findFiresTime;
        protected bool _isFireNearby;

        /// <summary>
        /// One scratch list is shared by all units, to collect fire positions.
        /// </summary>
        static List<Vector3> _v3Scratch = new List<Vector3>();
        public virtual bool IsStandingNearOpenFire()
        {
            // Real time builds up, and the fires are scanned only once it reaches a second;
            // between scans the cached answer is returned. For example, three calls with dt 0.4
            // give a scan on the third call, with 0.2 carried over.
            _findFiresTime += YTime.RealDt;

            if (_findFiresTime >= 1)
            {
                _findFiresTime -= 1f;
                _isFireNearby = false;
                _v3Scratch.Clear();

                World._heatSimulation.GetOpenFiresPositions(_v3Scratch);
                for (int i = 0; i < _v3Scratch.Count; i++)
                {
                    // 7 * 7 compares squared distance, so a fire counts within 7 units, height
                    // included.
                    if ((_v3Scratch[i] - Position).sqrMagnitude < 7 * 7)
                    {
                        _isFireNearby = true;
                        break;
                    }
                }
            }

            return _isFireNearby;
        }

        public virtual void Update()
        {
            // Walking backward lets expired effects be removed without skipping the next one.
            for (int i = (_statusEffects.Count - 1); i >= 0; i--)
            {
                _statusEffects[i].RemainingDuration -= YTime.RealDt;
                if (_statusEffects[i].RemainingDuration <= 0)
                {
                    RemoveStatusEffect(_statusEffects[i]);
                }
            }
        }

        public override void AddToWorld(WorldData world, Entity storage)
        {
            throw new Exception("Want to call AddUnitToWorld surrounded by storage helper in subclasses");
        }
        protected void AddUnitToWorld(WorldData world, Entity storage)
        {
            // The base entity is added first, then the unit registry, then the spawn notification.
            base.AddEntityToWorld(world, storage);
            world.AddUnit(Uid, this);
            world.EntitySpawned(this);
        }

        public override void RemoveFromWorld()
        {
            // The unit registry is cleared before the base removal, the reverse of AddUnitToWorld.
            World.RemoveUnit(Uid);
            base.RemoveFromWorld();
        }

        /// <summary>
        /// Returns null when the prototype has no CorpseChain. Otherwise it spawns the chain's
        /// first link with the unit's visual variant.
        /// </summary>
        public Entity CreateCorpse()
        {
            Entity corpse = null;
            UnitPrototype unitProto = (UnitPrototype)Prototype;
            if (unitProto.CorpseChain != null)
            {
                EntityVariantDescriptor vd = EntityUtility.GetVariantDescriptor(this);
                SpawnChainBehaviorModule scbm = new SpawnChainBehaviorModule();
                scbm.VisualIndex = vd.PrefabIndex;
                scbm.Link = unitProto.CorpseChain.Links[0];

                Vector3 pos = Position;
                Quaternion rot = Orientation;
                // The live transform is preferred over the stored Position and Orientation when it
                // exists.
                if (!Transform.IsNull())
                {
                    pos = Transform.position;
                    rot = Transform.rotation;
                }
                corpse = EntityUtility.CreateScLink(scbm, pos, rot);

                if (NameTr != NameOrigin)
                {
                    // we dont want corpse to have missing translation
                    corpse.SetName(NameTr);
                }

                g.SpawnStaticEntity(new SpawnJob(corpse), true, Storage);
            }

            return corpse;
        }

        public Entity CreateCorpseAndRemove()
        {
            // The corpse is made before the GameObject and the world entry are removed, while the
            // transform and Storage can still be read.
            Entity corpse = CreateCorpse();

            if (!GO.IsNull())
            {
                URemoveGO();
            }
            RemoveFromWorld();

            return corpse;
        }

        #region Unit attributes

        public abstract float MoveSpeed { get; } // current move speed
        public abstract float MaxMoveSpeed { get; } // maximum move speed
        public abstract CharacterController CharacterController { get; }
        public abstract CActorWaterInteraction WaterInteraction { get; }
        public abstract bool CanClimb { get; }
        public abstract float MaxClimbHeight { get; }
        public float GetAttributeValue(UnitAttribute attribute)
        {
            // The value is 100 plus the summed Mods. For example, active effects of +10 and -25
            // give 85.
            return 100 + _attributesTransient[(int)attribute];
        }

        public void _ModTransientAttribute(UnitAttribute attribute, float mod)
        {
            _attributesTransient[(int)attribute] += mod;
        }

        #endregion Unit attributes
        #region Serialization

        protected override void SerializeToBinaryImpl(BinarySerializer bu, ObjectWriteContext context)
        {
            base.SerializeToBinaryImpl(bu, context);
            // The count comes first, then each instance. This is the layout DeserializeUnit reads
            // from format 38 onward.
            bu.Write(_statusEffects.Count);
            for (int i = 0; i < _statusEffects.Count; i++)
            {
                _statusEffects[i].Serialize(bu, context);
            }
        }

        protected static void DeserializeUnit(Entity entity, BinaryDeserializer bu, ObjectReadContext context)
        {
            Entity.DeserializeEntity(entity, bu, context);
            var unit = entity as Unit;

            // Older formats have no effects section, so nothing more is read.
            if (context.FormatVersion >= 38)
            {
                int attrCount = bu.ReadInt();
                // Don't forget to take the added effects into account when migrating existing worlds
                // in v38. This means that this routine needs to be run after the effects
                // have been applied in the old world.
                for (int i = 0; i < attrCount; i++)
                {
                    // The attribute array itself is not saved. Re-adding each effect rebuilds it
                    // from the loaded Mods.
                    unit.AddStatusEffect(UnitStatusEffectInstance.Deserialize(bu, context));
                }
            }
        }
        #endregion

        public void _ClearAllStatusEffects()
        {
            for (int i = (_statusEffects.Count - 1); i >= 0; i--)
            {
                RemoveStatusEffect(_statusEffects[i]);
            }
        }

        public bool ContainsStatusEffect(UnitStatusEffectInstance statusEffect)
        {
            for (int i = (_statusEffects.Count - 1); i >= 0; i--)
            {
                // UnitStatusEffectInstance does not override equality, so this compares object
                // identity.
                if (_statusEffects[i] == statusEffect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Frees the trap for every effect source that has a LegHoldTrapModule. It does not remove
        /// any effects itself.
        /// </summary>
        internal void ClearLegHoldTrapStatusEffects()
        {
            for (int i = (_statusEffects.Count - 1); i >= 0; i--)
            {
                var entitySource = g.World.GetEntity(_statusEffects[i].SourceEntity);
                if (entitySource != null)
                {
                    LegHoldTrapModule trap = entitySource.GetModule<LegHoldTrapModule>();
                    if (trap != null)
                    {
                        trap.FreeTrappedUnit();
                    }
                }
            }
        }

        internal void ClearStatusEffects(Yuid effectSource)
        {
            for (int i = (_statusEffects.Count - 1); i >= 0; i--)
            {
                if (_statusEffects[i].SourceEntity == effectSource)
                {
                    RemoveStatusEffect(_statusEffects[i]);
                }
            }
        }

        internal bool IsAffectedByStatusEffect(Yuid effectSource)
        {
            for (int i = (_statusEffects.Count - 1); i >= 0; i--)
            {
                if (_statusEffects[i].SourceEntity == effectSource)
                {
                    return true;
                }
            }
            return false;
        }

        public void MergeStatusEffect(UnitStatusEffectInstance statusEffect)
        {
            for (int i = 0; i < _statusEffects.Count; i++)
            {
                // Matching on Mod and Attribute ignores the source. An equal effect extends the
                // duration instead of stacking: an existing 2 s merged with a new 5 s becomes 5 s,
                // and the Mod stays applied once.
                if (_statusEffects[i].Mod == statusEffect.Mod && _statusEffects[i].Attribute == statusEffect.Attribute)
                {
                    _statusEffects[i].RemainingDuration = Mathf.Max(_statusEffects[i].RemainingDuration, statusEffect.RemainingDuration);
                    return;
                }
            }

            AddStatusEffect(statusEffect);
        }

        public void AddStatusEffect(UnitStatusEffectInstance statusEffect)
        {
            _statusEffects.Add(statusEffect);
            _ModTransientAttribute(statusEffect.Attribute, statusEffect.Mod);
        }

        public void RemoveStatusEffect(UnitStatusEffectInstance statusEffect)
        {
            _statusEffects.Remove(statusEffect);
            // Subtracting the same Mod undoes the change made by AddStatusEffect.
            _ModTransientAttribute(statusEffect.Attribute, -statusEffect.Mod);
        }
    }

    public class UnitPrototype : EntityPrototype
    {
        [AudioReferenceEditor(Group = "Sounds", Name = "On damage", EditType = true, Optional = true)]
        public AudioReference OnDamageReceiveSound;

        [AudioReferenceEditor(Group = "Sounds", Name = "On drowning damage", EditType = true, Optional = true)]
        public AudioReference OnDrowningDamageReceiveSound;

        [AudioReferenceEditor(Group = "Sounds", Name = "On freezing damage", EditType = true, Optional = true)]
        public AudioReference OnFreezingDamageReceiveSound;

        [AudioReferenceEditor(Group = "Sounds", Name = "On overheating damage", EditType = true, Optional = true)]
        public AudioReference OnOverheatingDamageReceiveSound;

        [AudioReferenceEditor(Group = "Sounds", Name = "Hungry", EditType = true, Optional = true)]
        public AudioReference HungrySound;

        [AudioReferenceEditor(Group = "Sounds", Name = "Default step", EditType = true, Optional = true)]
        public AudioReference DefaultStepSound;

        [DictionaryEditor(CanEditValues = true, Group = "Sounds")]
        [SerializeAsReference(Target = RAT.Key)]
        [ReferenceEditor(Target = RAT.Key)]
        [AudioReferenceEditor(Target = RAT.Value, EditType = true)]
        public Dictionary<Voxel, AudioReference> StepSounds;

        [DictionaryEditor(CanEditValues = true, Group = "Sounds")]
        [AudioReferenceEditor(Target = RAT.Value, EditType = true)]
        public Dictionary<string, AudioReference> AnimEventSounds;

        [DictionaryEditor(CanEditValues = true, Group = "Particles")]
        [SerializeAsReference(Target = RAT.Key)]
        [ReferenceEditor(Target = RAT.Key)]
        [OptionalEditor(Target = RAT.Value)]
        public Dictionary<Voxel, PrefabReference> StepParticles;

        [DictionaryEditor(CanEditValues = true, Group = "Particles")]
        [SerializeAsReference(Target = RAT.Key)]
        [ReferenceEditor(Target = RAT.Key)]
        [OptionalEditor(Target = RAT.Value)]
        public Dictionary<Voxel, PrefabReference> JumpParticles;

        [OptionalEditor(Group = "Particles")]
        public PrefabReference DefaultParticle;

        /// <summary>
        /// When this is null, CreateCorpse spawns nothing and returns null.
        /// </summary>
        [SerializeAsReference]
        [ReferenceEditor]
        public SpawnChain CorpseChain = null;

        private static XmlCodec GetCustomXmlCodec()
        {
            return BuildEntityXmlCodec(typeof(UnitPrototype));
        }

    }
}
