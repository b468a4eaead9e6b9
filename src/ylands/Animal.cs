/*
 * Animal simulates one creature on the master: it decides where to go, steers, moves it through a
 * CharacterController, and tracks taming, aggressivity, hunger and nearby players and fires. Each
 * frame Update first passes the ShouldProceedWithUpdate gate. It then runs one of two AI paths: an
 * FSM behaviour object created by reflection, or a small behaviour tree. Both paths feed
 * obstacle-ray steering, turn-rate limiting, speed easing and Move, which applies gravity and
 * motion-type rules. Position history saved every 0.1 s paces the costlier work (neighbour search,
 * visibility raycasts) and drives stuck detection. OnGOAssigned registers the animal with the
 * manager and builds its AI. OnGORemoved and HandleDeath undo that, and path searches run a little
 * each frame until a callback receives the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using TerrainEngine;
using RootMotion.FinalIK;
using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Animal entity in the simulation.
    /// </summary>
    public sealed class Animal : Unit
    {
        public static int ANIMAL_FOLLOW_DISTANCE_SQR = 1000;

        /// <summary>
        /// Detail level set by UpdateLOD from the nearest player's distance: LOD_0 under 10 units,
        /// LOD_1 under 15, LOD_2 beyond.
        /// </summary>
        public enum AILOD
        {
            LOD_0 = 0,
            LOD_1 = 1,
            LOD_2 = 2,
        };

        /// <summary>
        /// Chooses which AI path OnAnimatorInited builds and Update runs: the reflected FSM
        /// behaviour or the locally built behaviour tree.
        /// </summary>
        public enum AIImplementation
        {
            FSM, BehaviourTree
        };

        /// <summary>
        /// Governs IsSafeToStep's rules, how Move sets the vertical component, and whether moved
        /// distance is measured flat or in 3D.
        /// </summary>
        public enum MotionType
        {
            Walking, Swimming, Diving, Flying
        };


        #region Fields
        /// <summary>
        /// Its default is FSM, the first enum member; Update and OnAnimatorInited branch on it.
        /// </summary>
        private AIImplementation _aiImpl;
        /// <summary>
        /// LOD thresholds compared against PlayerDistance in UpdateLOD; LOD1_PLAYER_DISTANCE's
        /// value 10 is also used as the hunger rate and the history-timer divisor.
        /// </summary>
        private const float LOD2_PLAYER_DISTANCE = 15.0f;
        private const float LOD1_PLAYER_DISTANCE = 10.0f;
        /// <summary>
        /// Found on the script in OnGOAssigned; Update switches it off when the local player is
        /// more than 75 units away and back on inside that range.
        /// </summary>
        private Grounder _grounder;
        private AILOD _aiLOD;

        /// <summary>
        /// Current movement target.
        /// </summary>
        public Vector3 Target;

        public delegate void ReceivedOrder(int orderID, Entity orderSender);

        /// <summary>
        /// Notification about received player order.
        /// </summary>
        public ReceivedOrder OnOrderReceived;
        
        /// <summary>
        /// Notifies about domestication level change.
        /// </summary>
        public Action OnDomesticationLevelUpdate = () => { };
        /// <summary>
        /// Notifies about name change.
        /// </summary>
        public Action OnNameUpdate = () => { };
        /// <summary>
        /// Notifies about HP change.
        /// </summary>
        public Action OnHPUpdate = () => { };
        /// <summary>
        /// Raised by OnStateChanged after the script has been told; unlike the handlers above it
        /// has no empty default, so it stays null until OnGOAssigned subscribes OnUpdateState.
        /// </summary>
        public Action<YFSM.States, YFSM.States> OnAIStateChanged;

        /// <summary>
        /// Dictionary containing domestication level for each player against this animal
        /// </summary>
        private Dictionary<Yuid, int> _domestication = new Dictionary<Yuid, int>();

        /// <summary>
        /// Backing flag for DisableAI; the two fields below hold the animation and movement speeds
        /// saved on disable and restored on enable.
        /// </summary>
        private bool _disableAI;
        private float _prevAnimSpeed;
        private float _prevMovementSpeed;

        /// <summary>
        /// When set, ShouldProceedWithUpdate only syncs data from the transform and records
        /// history, skipping all AI and steering.
        /// </summary>
        public bool ExternallyControlled;

        public PassiveTimer LoyaltyTimer = new PassiveTimer();

        #region AI Stuff

        /// <summary>
        /// Set by Create and by both deserializers; SpawnDistance measures the flat distance from
        /// it.
        /// </summary>
        private Vector3 _spawnPosition;
        /// <summary>
        /// Restored from saves and handed to a newly created FSM behaviour as its initial state.
        /// </summary>
        private YFSM.States _aiState;
        /// <summary>
        /// Game hours since the animal was last asleep, furiously attacking or fleeing; Update
        /// resets it to 0 in those states and adds YTime.GameDt otherwise.
        /// </summary>
        private float _timeOfSafeVigilanceH;

        /// <summary>
        /// Level of domestication that is considered calm.
        /// </summary>
        public const int CALM_DOMESTICATION_LEVEL = 75;

        /// <summary>
        /// Initial level of domestication.
        /// </summary>
        [Script(Name = "Default domestication level", Description = "")]
        private int _defaultDomesticationLevel;

        /// <summary>
        /// Loyalty level of animal.
        /// </summary>
        private int _loyaltyLevel;


        /// <summary>
        /// How is animals currently moved.
        /// </summary>
        private MotionType _motionType;
        /// <summary>
        /// Type of voxel blocks that lie at animal`s base.
        /// </summary>
        private VoxelTypes _currentVoxelType;
        /// <summary>
        /// Type of voxel blocks that lie on animal`s head.
        /// </summary>
        private VoxelTypes _currentVoxelTypeAboveAnimal;

        /// <summary>
        /// Nearest player
        /// </summary>
        private Player _nearestPlayer;
        /// <summary>
        /// Refreshed only on history-save frames by a raycast against building layers, and only
        /// when the nearest player is within 30 units.
        /// </summary>
        private bool _nearestPlayerIsVisible;
        /// <summary>
        /// Distance to the nearest counted player, or the square root of float.MaxValue when there
        /// is none; the delta holds its change since the previous frame.
        /// </summary>
        private float _nearestPlayerDistance;
        private float _nearestPlayerDistanceDeltaLastFrame;

        /// <summary>
        /// Set when the step ahead is unsafe or movement is blocked; Move reads it for diving and
        /// Update uses it to zero the speed fed to the animation.
        /// </summary>
        private bool _stuck;
        /// <summary>
        /// While true, the controller's slope limit has been raised by 1.5x and _defaultSlopeLimit
        /// holds the value to restore once the animal moves freely again.
        /// </summary>
        private bool _improvedSlopeLimit;
        private float _defaultSlopeLimit;

        /// <summary>
        /// Actual heading after turn-rate limiting, against _currentMoveSpeed;
        /// _desiredMoveDirection is the unlimited heading requested by the AI.
        /// </summary>
        private Vector3 _currentMoveDirection;
        private float _currentMoveSpeed;
        private Vector3 _desiredMoveDirection;

        /// <summary>
        /// Vertical speed applied only while walking; it grows negative in the air, is held at -1
        /// or above on the ground, and a jump sets it positive.
        /// </summary>
        private float _currentGravitySpeed;

        /// <summary>
        /// Jump delay while blocked, and the short delay before the rapid-stop easing in
        /// UpdateMoveSpeed.
        /// </summary>
        private PassiveTimer _canJumpTimer;
        private PassiveTimer _startStoppingRapidlyTimer;

        /// <summary>
        /// Amount of aggressivity, which the animal has at the moment.
        /// </summary>
        private float _aggressivity;

        /// <summary>
        /// Amount of food, which the animal needs to eat.
        /// </summary>
        private float _hunger;
        #endregion // AI Stuff

        /// <summary>
        /// Time from last history position save to HistoryPositions array.
        /// </summary>
        private float _timeFromLastHistoryPositionSave;

        // AI
        private List<Animal> _animalsInNeighbourhood;
        /// <summary>
        /// Both lists are rebuilt by HandleUnitsInNeighbourhood from the 7-unit sphere cast in
        /// _animalsInNeighbourhood, split by prototype ID.
        /// </summary>
        private List<Animal> _sameSpeciesInNeighbourhood;
        private List<Animal> _differentSpeciesInNeighbourhood;

        /// <summary>
        /// Animal corpse UID
        /// </summary>
        public Yuid CorpseID;

        /// <summary>
        /// Zero means not yet measured; AntiHeadProblem fills it once from the model bounds.
        /// </summary>
        float AntiHeadRaycastDistance = 0.0f;

        /// <summary>
        /// Upper bound for aggressivity, hunger and domestication, and the divisor that turns
        /// SPEED_FACTOR and levels into 0..1 ratios.
        /// </summary>
        public const float MAX_STAT_VALUE = 100f;

        /// <summary>
        /// Set on frames when a front ray hit; on the next hit frame the evasion turn builds on
        /// _lastMoveDirection instead of restarting from the requested heading.
        /// </summary>
        private bool _wasEvadingObstacleLastFrame;
        private Vector3 _lastMoveDirection = Vector3.zero;
        private float _findFiresInDirectionTime;
        #endregion

        #region BehaviourTree
        /// <summary>
        /// Tree and nodes used only when AIImpl is BehaviourTree; OnAnimatorInited creates and
        /// wires them.
        /// </summary>
        private BehaviourTree _behaviourTree;

        // root
        private Selector _rootSelector;

        // idle sequence
        private Sequence _idleSequence;
        private FindRandomMoveTargetAction _findRandomMoveTargetAction;
        private Selector _idleSelector;

        //follow path
        private Sequence _followPathSequence;
        private MoveToTargetAction _moveToTargetAction;
        private FollowPathAction _followPathAction;
        private FindPathAction _findPathAction;

        // play anim
        private PlayIdleAnimationAction _playIdleAnimAction;

        /// <summary>
        /// Creates the neighbourhood lists and timers up front, so the update methods can clear and
        /// query them without null checks.
        /// </summary>
        public Animal()
        {
            _sameSpeciesInNeighbourhood = new List<Animal>();
            _differentSpeciesInNeighbourhood = new List<Animal>();
            _animalsInNeighbourhood = new List<Animal>();

            _canJumpTimer = new PassiveTimer();
            _startStoppingRapidlyTimer = new PassiveTimer();
        }
        #endregion

        #region Behaviour
        /// <summary>
        /// Reports which AI path this animal runs; there is no setter here.
        /// </summary>
        public AIImplementation AIImpl {
            get { return _aiImpl; }
        }

        /// <summary>
        /// Pauses AI by zeroing movement and stopping the animator, keeping the previous speeds so
        /// that re-enabling restores the same pace.
        /// </summary>
        public bool DisableAI
        {
            get
            {
                return _disableAI;
            }

            set
            {
                // Repeated assignments of the same value return here, so a second disable cannot
                // overwrite the saved speeds with zeros.
                if (_disableAI == value)
                    return;

                if (value)
                {
                    // The speeds are saved before they are zeroed; this order is what lets the
                    // re-enable branch bring them back.
                    _prevAnimSpeed = Script.Animation.CurrentSpeed;
                    _prevMovementSpeed = _currentMoveSpeed;
                    _currentMoveSpeed = 0f;

                    StopAnimal();
                }

                // The flag changes between the two branches, so StopAnimal runs while AI still
                // reads as enabled and the restore runs after it reads as disabled.
                _disableAI = value;

                if (!value)
                {
                    Script.Animation.CurrentSpeed = _prevAnimSpeed;
                    _currentMoveSpeed = _prevMovementSpeed;
                    Script.Animation.SetCurrentSpeedInAnimator();
                }

                // Reports 0 after a disable or the restored speed after an enable.
                OnTargetSpeedChanged(_currentMoveSpeed);
            }
        }

        /// <summary>
        /// UID of the player that has (not only tamed, but although only wants to obey) this animal.
        /// </summary>
        public Yuid MasterPlayerID
        {
            // The master is kept in the entity's uint property store at index 2 rather than in a
            // field; Yuid.Empty means no master.
            get { return new Yuid(GetUintProperty(2)); }
            set { SetUintProperty(2, value.Value);  }
        }

        public bool CanBeCalledNow(Player player)
        {
            // Callable only when the caller is the master, has reached MinimalLevelToTame, the
            // animal is not asleep, and no trap effect holds it.
            return MasterPlayerID == player.Uid && IsDomesticatedBy(this, player) && AIState != YFSM.States.Sleep && !IsTrapped();
        }
        public bool IsTrapped()
        {
            // A trap is a SPEED_FACTOR status effect with a modifier of -1000 or lower; one such
            // effect is enough.
            for (int i = _statusEffects.Count - 1; i >= 0; --i)
                if (_statusEffects[i].Attribute == UnitAttribute.SPEED_FACTOR && _statusEffects[i].Mod <= -1000f)
                    return true;
            return false;
        }
        bool IsDomesticatedBy(Animal animal, Player player)
        {
            // Reads through DomesticationLevel, so checking a player seeds their entry with the
            // default level if none exists.
            return DomesticationLevel(player.Uid) >= Prototype.Behaviour.Domestication.MinimalLevelToTame;
        }

        /// <summary>
        /// Check if animal is tamed.
        /// </summary>
        /// <returns>True if animal is tamed, false otherwise</returns>
        public bool IsTamed()
        {
            // Tamed means any master is set, whether or not that player is currently in the world.
            return MasterPlayerID != Yuid.Empty;
        }

        /// <summary>
        /// Returns player who owns the animal.
        /// </summary>
        /// <returns>Player whose current owner or null, when there is no owner.</returns>
        public Player GetOwner()
        {
            Player ret;
            // Returns null when the master is unset or not in the world's player table.
            if (g.World._players.TryGetValue(MasterPlayerID, out ret))
                return ret;
            return null;
        }

        /// <summary>
        /// Gives order to animal.
        /// </summary>
        /// <param name="order">Order ID</param>
        /// <param name="payload">Document object with additional parameters.</param>
        public void Order(YFSM.Orders order, TransitionPayload payload = null)
        {
            // Orders reach only an FSM behaviour, sent with no sender entity; with a behaviour
            // tree the call does nothing.
            if (FSM != null)
            {
                FSM.OnOrderReceived((int)order, null, payload);
            }
        }

        /// <summary>
        /// Narrow views of the base script and prototype; the casts assume the attached script is
        /// the CAnimalScript named by GetAttachedScriptType.
        /// </summary>
        public new CAnimalScript Script
        {
            get { return (CAnimalScript)base.Script; }
        }

        public CAnimalManager AnimalManager
        {
            get { return World._animalSimulation; }
        }

        public IYAnimalBehaviour Behaviour { get; set; }

        /// <summary>
        /// Null when Behaviour is not a YFSM, which Order checks for.
        /// </summary>
        YFSM FSM
        {
            get { return this.Behaviour as YFSM; }
        }

        public new AnimalPrototype Prototype
        {
            get { return base.Prototype as AnimalPrototype; }
        }

        protected override void ApplyHealPoints(float hppoints)
        {
            base.ApplyHealPoints(hppoints);
            // Heals through the base first, then notifies listeners such as the hint refresh added
            // in OnGOAssigned.
            OnHPUpdate();
        }

        /// <summary>
        /// Position where the animal was spawned.
        /// </summary>
        public Vector3 SpawnPosition
        {
            get { return _spawnPosition; }
            set { _spawnPosition = value; }
        }

        public YFSM.States AIState
        {
            get { return _aiState; }
            set { _aiState = value; }
        }

        public AILOD AILod
        {
            get { return _aiLOD; }
        }

        public float Aggressivity
        {
            get { return _aggressivity; }
        }

        public float Hunger
        {
            get { return _hunger; }
        }

        public int DefaultDomesticationLevel
        {
            get { return _defaultDomesticationLevel; }
        }

        public int LoyaltyLevel
        {
            get { return _loyaltyLevel; }
        }

        public bool IsLoyal
        {
            // Loyal once _loyaltyLevel reaches 60; for example 59 gives 0.98 and 60 gives 1.0.
            get { return (_loyaltyLevel / 60f) >= 1; }
        }

        /// <summary>
        /// Behaviour tree root node.
        /// </summary>
        public BehaviourTree BehaviourTree
        {
            get { return _behaviourTree; }
        }

        public bool HasCallReactionEnded { get; set; }

        public string AILastTriggeredTransition { get; set; }

        /// <summary>
        /// No vigilance time counter.
        /// </summary>
        public float TimeOfVigilance
        {
            get { return _timeOfSafeVigilanceH; }
            private set { _timeOfSafeVigilanceH = value; }
        }

        public void GetAttackDamage(int attackID, out int damage, out DamageType type)
        {
            // Both outputs get defaults first, so an invalid attack ID still leaves them set:
            // damage 0 and type _BEGIN.
            damage = 0;
            type = DamageType._BEGIN;

            // Only AttackDmg's length is checked; AttackType is indexed by the same ID.
            if (attackID < 0 || attackID >= Prototype.AttackDmg.Length)
            {
                Debug.LogWarning("There is not defined attack damage for attack #" + attackID + " for " + Prototype.Name);
                return;
            }

            damage = Prototype.AttackDmg[attackID];
            type = Prototype.AttackType[attackID];
        }

        public void ModifyAggressivity(int mod)
        {
            // Clamps to 0..100 in two steps; for example 95 + 10 gives 100, and 3 - 10 gives 0.
            _aggressivity = Math.Min(MAX_STAT_VALUE, _aggressivity + mod);
            _aggressivity = Math.Max(0.0f, _aggressivity);
        }

        /// <summary>
        /// Modifies aninam domestication level for given player.
        /// </summary>
        /// <param name="mod">Modification value.</param>
        /// <param name="uid">Player Uid</param>
        /// <returns>New domestication level. (in range <0;100>).</returns>
        public int ModDomesticationLocal(int mod, Yuid uid)
        {
            int value;

            // A player with no entry starts from 0 here, since TryGetValue leaves the value at its
            // default; DomesticationLevel is the one that seeds the default level.
            _domestication.TryGetValue(uid, out value);

            // The result is stored clamped to 0..100, for example 90 + 25 gives 100, and every
            // call fires OnDomesticationLevelUpdate, even if the value did not change.
            value = Mathf.Clamp(value + mod, 0, 100);
            _domestication[uid] = value;
            OnDomesticationLevelUpdate();
            return value;
        }

        public void IncreaseLoyalty()
        {
            // Adds 1 per call until the level reaches 60, where IsLoyal holds and further calls do
            // nothing.
            if (!IsLoyal)
                _loyaltyLevel++;
        }

        /// <summary>
        /// Function that return percentage domestication between owner and animal.
        /// </summary>
        /// <param name="id">Player Uid</param>
        /// <returns>Domestication of animal for player spicified by id.</returns>
        public float GetDomesticationPercentage(Yuid id)
        {
            // An animal whose master is set but not in the world reports exactly the taming
            // threshold, for example 40 gives 0.4, whichever player is asked.
            if (MasterPlayerID != Yuid.Empty && GetOwner() == null)
            {
                return Prototype.Behaviour.Domestication.MinimalLevelToTame / MAX_STAT_VALUE;
            }

            int value;
            _domestication.TryGetValue(id, out value);
            // Unknown players read as 0 here without being added to the dictionary.
            return value / MAX_STAT_VALUE;
        }

        /// <summary>
        /// Gets animal domestication level value for specified player.
        /// </summary>
        /// <param name="uid">Player Uid</param>
        public int DomesticationLevel(Yuid uid)
        {
            // Same absent-master rule as the percentage: MinimalLevelToTame, round-tripped through
            // the 0..1 ratio.
            if (MasterPlayerID != Yuid.Empty && GetOwner() == null)
            {
                return Mathf.RoundToInt(GetDomesticationPercentage(uid) * MAX_STAT_VALUE);
            }
            // Entries are created lazily with the default level, clamped to at least 0, so the
            // first query for a player fixes their starting level.
            if (!_domestication.ContainsKey(uid))
                _domestication.Add(uid, Math.Max(0, _defaultDomesticationLevel));
            return _domestication[uid];
        }

        /// <summary>
        /// Modifies animal`s hunger level.
        /// </summary>
        /// <param name="mod">Modification value.</param>
        public void ModifyHunger(int mod)
        {
            // Clamps hunger to 0..100 just as aggressivity is clamped.
            _hunger = Math.Min(MAX_STAT_VALUE, _hunger + mod);
            _hunger = Math.Max(0.0f, _hunger);

            // Every call also heals 10 points, whatever the sign of mod, and through
            // ApplyHealPoints fires OnHPUpdate.
            ApplyHealPoints(10f);
        }

        public void DisableAIForSeconds(bool enable, float seconds)
        {
            // Hands the timed disable to the script.
            Script.DisableAIForSeconds(enable, seconds);
        }
        #endregion

        #region Unity
        #region Behaviour tree.
        public List<Animal> SameSpeciesInNeighbourhood
        {
            get { return _sameSpeciesInNeighbourhood; }
        }

        public List<Animal> DifferentSpeciesInNeighbourhood
        {
            get { return _differentSpeciesInNeighbourhood; }
        }

        /// <summary>
        /// MoveSpeed and DesiredSpeed share _currentMoveSpeed, so setting DesiredSpeed directly
        /// changes the speed that Move uses next.
        /// </summary>
        public override float MoveSpeed
        {
            get { return _currentMoveSpeed; }
        }
        public float DesiredSpeed
        {
            get { return _currentMoveSpeed; }
            set { _currentMoveSpeed = value; }
        }
        /// <summary>
        /// Speed limits come from the prototype; IdleSpeedRatio scales MaxMoveSpeed for the
        /// behaviour tree's idle move actions.
        /// </summary>
        public override float MaxMoveSpeed
        {
            get { return Prototype.MaxMoveSpeed; }
        }
        public float IdleSpeedRatio
        {
            get { return Prototype.IdleSpeedRatio; }
        }
        public Vector3 MoveDirection
        {
            get { return _desiredMoveDirection; }
            set { _desiredMoveDirection = value; }
        }
        /// <summary>
        /// The last displacement passed to the CharacterController, written by Move every call.
        /// </summary>
        public Vector3 MoveVector { get; private set; }

        public bool Stuck {
            get { return _stuck; }
        }

        /// <summary>
        /// Any animal that can dive or swim may sleep in water.
        /// </summary>
        public bool CanSleepInWater
        {
            get { return Prototype.CanDive || Prototype.CanSwim; }
        }

        #endregion // Behaviour tree.

        #region Animal Helpers

        /// <summary>
        /// Returns null: animals use no water-interaction component, and water is handled by the
        /// voxel checks in this class.
        /// </summary>
        public override CActorWaterInteraction WaterInteraction
        {
            get
            {
                return null;
            }
        } 

        public override CharacterController CharacterController
        {
            get { return Script.Controller; }
        }

        /// <summary>
        /// Every animal may climb steps up to 0.6 units.
        /// </summary>
        public override bool CanClimb
        {
            get { return true; }
        }
        public override float MaxClimbHeight
        {
            get { return 0.6f; }
        }
        #endregion

        #region Unity Callbacks
        public List<Entity> GetItemInSphereRadiusFromHead(TagSet classSet, float sphereRadius)
        {
            List<Entity> entityList = new List<Entity>();
            // The sphere sits 0.7 units ahead of the animal's origin and 0.1 up, roughly at its
            // head.
            Vector3 sphereCenter = Transform.position + Transform.forward * 0.7f + Vector3.up * 0.1f;
            // Only colliders on the static-interactive mask are considered, and only those
            // carrying a CEntityScript yield an entity.
            Collider[] hitColliders = Physics.OverlapSphere(sphereCenter, sphereRadius, Constants.Instance.MaskAllStaticInteractive);
            for (int i = 0, endI = hitColliders.Length; i < endI; ++i)
            {
                Collider c = hitColliders[i];
                CEntityScript go = c.GetComponent<CEntityScript>();
                if (go != null)
                {
                    Entity item = go.Entity;
                    // Skips the animal itself, the local player and entities with no prototype.
                    if (item != this
                        && item != null
                        && item != g.Player
                        && item.Prototype != null)
                    {
                        // An entity matches if any class tag of its prototype IsA any tag in
                        // classSet.
                        foreach (Tag protoClassMemberClass in item.Prototype.Class.Members)
                        {
                            foreach (Tag otherClass in classSet.Members)
                            {
                                // The Contains check keeps each entity once, even when several of
                                // its colliders or tags match.
                                if (protoClassMemberClass.IsA(otherClass) && !entityList.Contains(item))
                                    entityList.Add(item);
                            }

                            // Also matches entities whose LootModule yields loot of a requested
                            // class; the check sits inside the per-member loop, so it repeats once
                            // per prototype class member.
                            LootModule loot = item.GetModule<LootModule>();
                            if (loot != null)
                            {
                                foreach (Tag lootProtoMemberClass in loot.Loot.Class.Members)
                                {
                                    foreach (Tag otherClass in classSet.Members)
                                    {
                                        if (lootProtoMemberClass.IsA(otherClass) && !entityList.Contains(item))
                                            entityList.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return entityList;
        }
        bool AntiHeadProblem(Vector3 position, Vector3 moveVector)
        {
            // Detects walls and steep rises right at the animal's front; only walking animals are
            // checked, and a zero move vector always passes.
            Ray ray = new Ray(Script.FrontTransform.position, moveVector);

            // Measured once from the renderer bounds: half the model height (extents.y) plus 0.5;
            // for example a 1.2-unit-tall model probes 1.1 units.
            if(AntiHeadRaycastDistance == 0)
            {
                Bounds b = GameObjectUtil.GetBounds(Transform.gameObject, false);
                AntiHeadRaycastDistance = b.extents.y + 0.5f;
            }
            
            if (_motionType == MotionType.Walking && ray.direction != Vector3.zero)
            {
                Debug.DrawRay(ray.origin, ray.direction, Color.yellow);
                RaycastHit hitInfo;
                // First probe runs along the move direction; any surface steeper than the
                // controller's slope limit counts as blocking.
                if (Physics.Raycast(ray, out hitInfo, AntiHeadRaycastDistance, g.Constant.LayerTerrainOrBuildingMask))
                {
                    float terrainSlope = Vector3.Angle(hitInfo.normal, Vector3.up);

                    // fix issue that if quadruped animal walks on flat surface but against wall.
                    if (terrainSlope > CharacterController.slopeLimit)
                    {
                        return true;
                    }
                }

                // Second probe runs straight down from the front; a steep surface blocks only if
                // its hit point is above the position being tested.
                ray = new Ray(Script.FrontTransform.position, -Transform.up);
                Debug.DrawRay(ray.origin, ray.direction, Color.magenta);
                if (Physics.Raycast(ray, out hitInfo, AntiHeadRaycastDistance, g.Constant.LayerTerrainOrBuildingMask))
                {
                    float terrainSlope = Vector3.Angle(hitInfo.normal, Vector3.up);

                    // fix issue that if quadruped animal walks on flat surface but against wall.
                    if (terrainSlope > CharacterController.slopeLimit)
                    {
                        if (hitInfo.point.y > position.y)
                            return true;
                    }
                }
            }

            return false;
        }
        public bool IsSafeToStep(Vector3 position, Vector3 moveVector, bool antiHeadScript = true)
        {
            Vector3 destCoords = position + moveVector;
            Debug.DrawLine(destCoords, destCoords + Vector3.up, Color.green);

            WorldEngine engine = World.Engine;

            byte voxelType;
            float voxelFloatValue;

            TerrainUtil.GetByteAndFloat(engine, destCoords, out voxelType, out voxelFloatValue);

            byte topVoxelType = 0;
            float topVoxelFloat = 0;

            Vector3 aboveGroundCoords = position + moveVector;
            // Without a terrain block at the destination the step is refused, by the final return
            // false.
            TerrainBlock aboveGroundBlock = engine.GetBlockFromWorldPosition(aboveGroundCoords);
            if (aboveGroundBlock != null)
            {
                float waterDepth = 0.0f;
                VectorI3 aboveGroundVoxel = aboveGroundBlock.GetVoxelFromWorldPosition(aboveGroundCoords);
                VoxelTypes aboveGroundType = engine.Palette.GetType(aboveGroundBlock.GetByte(aboveGroundVoxel.x, aboveGroundVoxel.y, aboveGroundVoxel.z, false));
                int waterplaneFound = Int32.MaxValue;

                // The head probes run before any voxel scan, so a blocking wall refuses the step
                // even over walkable ground.
                if (antiHeadScript && AntiHeadProblem(position, moveVector))
                    return false;

                if (_motionType == MotionType.Walking)
                {
                    // Walking scans five voxels at the destination column, from 2 above down to 2
                    // below, until it meets an empty one.
                    for (int yOffset = 2; yOffset >= -2; yOffset--)
                    {
                        aboveGroundBlock.GetByteAndFloat(aboveGroundVoxel.x, aboveGroundVoxel.y + yOffset, aboveGroundVoxel.z, ref topVoxelType, ref topVoxelFloat, false);

                        // Voxels filled below 0.01 count as empty (TRANSLUCENT) whatever their
                        // byte says.
                        VoxelTypes topType = topVoxelFloat < 0.01f
                                ? VoxelTypes.TRANSLUCENT
                                : engine.Palette.GetType(topVoxelType);

                        // Fluid adds its fill to the total depth, and the highest fluid voxel
                        // marks the water surface offset.
                        if (topType == VoxelTypes.FLUID)
                        {
                            waterDepth += topVoxelFloat;
                            if (waterplaneFound == Int32.MaxValue)
                                waterplaneFound = yOffset;
                        }
                        else if (topType == VoxelTypes.TRANSLUCENT)
                        {
                            // Under water the step is allowed only if the empty voxel is within
                            // ceil(WaterWalkDepth) levels of the surface and the fill total stays
                            // under WaterWalkDepth. With depth 1.5: surface at +1, fills 0.6 at +1
                            // and 0, empty at -1 gives 2 <= 2 and 1.2 < 1.5, so it passes.
                            if (waterplaneFound != Int32.MaxValue)
                            {
                                // Is whole animal standing?
                                return waterplaneFound - yOffset <= Mathf.CeilToInt(Prototype.WaterWalkDepth) && waterDepth < Prototype.WaterWalkDepth;
                            }

                            // An empty voxel met before any fluid means open air at the
                            // destination, so walking may step there.
                            return true;
                        }
                    }

                    // Opaque voxels are skipped by the scan; if no empty one appears in the five,
                    // the step is allowed only when the destination voxel itself is opaque.
                    return aboveGroundType == VoxelTypes.OPAQUE;
                }
                if (_motionType == MotionType.Swimming
                    || _motionType == MotionType.Diving)
                {
                    // Swimmers and divers may move only into a fluid voxel.
                    return aboveGroundType == VoxelTypes.FLUID;
                }
                if (_motionType == MotionType.Flying)
                {
                    // Flying animals accept any destination that lies inside a loaded block.
                    return true;
                }
            }
            return false;
        }

        public void OnGameObjectEnableChanged(bool enable)
        {
            // Passes the enable state on to whichever behaviour exists; before OnAnimatorInited
            // creates one, nothing happens.
            if (Behaviour != null)
                Behaviour.OnGameObjectEnableChanged(enable);
        }
        #endregion

        void OnStateChanged(YFSM.States oldState, YFSM.States currentState)
        {
            // The script reacts first, then the public OnAIStateChanged listeners.
            Script.OnAIStateChanged(oldState, currentState);
            OnAIStateChanged(oldState, currentState);
        }

#pragma warning disable HollowTransform// disable warning because we do not worry about animal transform.
        public void OnAnimatorInited()
        {
            if (_aiImpl == AIImplementation.FSM)
            {
                if (Behaviour == null)
                {
                    // Looks up the FSM behaviour type by name inside the ylands namespace and
                    // constructs it with this animal as the only constructor argument.
                    Type classType = Type.GetType("ylands." + Prototype.BehaviourClassName);

                    Behaviour = Activator.CreateInstance(classType, new object[] { this }) as IYAnimalBehaviour;
                    // Starts from the saved AIState, so a loaded animal resumes its state rather
                    // than the behaviour's default.
                    Behaviour.InitState = AIState;

                    (Behaviour as YFSM).OnStateChanged += OnStateChanged;
                    // The state-change handler is attached before Start, so a transition made
                    // during Start still reaches OnStateChanged.
                    Behaviour.Start();
                }
            }
            else if (_aiImpl == AIImplementation.BehaviourTree)
            {
                // Builds a fresh tree on each call. The root selector holds the idle sequence:
                // pick a random target, then an idle selector whose scheduler runs the
                // move-to-target action every 0.125 s.
                _behaviourTree = new BehaviourTree();
                _idleSequence = new Sequence(_behaviourTree);
                _rootSelector = new Selector(_behaviourTree);
                _idleSelector = new Selector(_behaviourTree);
                _findPathAction = new FindPathAction(this);
                _followPathSequence = new Sequence(_behaviourTree);

                _findRandomMoveTargetAction = new FindRandomMoveTargetAction(this);
                // Both move actions use the idle pace, IdleSpeedRatio times MaxMoveSpeed; for
                // example 0.3 × 5 gives 1.5 units per second.
                _moveToTargetAction = new MoveToTargetAction(this, Prototype.IdleSpeedRatio * MaxMoveSpeed);
                _followPathAction = new FollowPathAction(this, Prototype.IdleSpeedRatio * MaxMoveSpeed);
                _playIdleAnimAction = new PlayIdleAnimationAction(this);

                //build the Tree
                Scheduler scheduler = new Scheduler(_moveToTargetAction, 0.125f /* 8Hz */);

                // idle sequence
                _idleSequence.Add(_findRandomMoveTargetAction);
                // The idle selector is added to the idle sequence before the scheduler is added to
                // it.
                _idleSequence.Add(_idleSelector);
                _idleSelector.Add(scheduler);

                _followPathSequence.Add(_findPathAction);
                _followPathSequence.Add(_followPathAction);

                // root
                _rootSelector.Add(_idleSequence);

                //start the root node
                _behaviourTree.Start(_rootSelector);
            }
        }
#pragma warning restore HollowTransform
        #endregion

        bool UpdateHistoryPosition()
        {
            // Counts down in real time and saves a position each time the counter drops below
            // zero, returning true only on those frames.
            _timeFromLastHistoryPositionSave -= YTime.RealDt;

            if (_timeFromLastHistoryPositionSave < 0f)
            {
                // Adds 0.1 instead of resetting, so the cadence keeps its average; for example
                // 0.02 - 0.05 = -0.03, then +0.1 = 0.07 until the next save.
                _timeFromLastHistoryPositionSave += 0.1f;

                UpdateHistoryPositions(Position);
                return true;
            }
            return false;
        }

        void UpdateLOD()
        {
            // Picks detail by PlayerDistance; for example 12 units gives LOD_1 and 20 gives LOD_2.
            if (PlayerDistance < LOD1_PLAYER_DISTANCE)
            {
                _aiLOD = AILOD.LOD_0;
            }
            else
            {
                if (PlayerDistance < LOD2_PLAYER_DISTANCE)
                {
                    _aiLOD = AILOD.LOD_1;
                }
                else
                {
                    _aiLOD = AILOD.LOD_2;
                }
            }
        }

        bool ShouldProceedWithUpdate()
        {
            // Only the master simulates animals, and only once the game is ready; other peers skip
            // the whole update.
            if (!g.IsGameReady || !g.IsMaster)
                return false;

            // Hunger rises even for externally controlled or dead animals, because it runs before
            // those checks.
            IncreaseHunger();

            // Externally driven animals only run the base update (when alive), pull their data
            // from the transform and keep the history sampling going.
            if (ExternallyControlled)
            {
                if (IsAlive)
                    base.Update();

                _LoadDataFromTransform();

                UpdateHistoryPosition();

                return false;
            }

            // Dead animals still call Move while their collider is on, so gravity and the last
            // heading keep acting on the body.
            if (!IsAlive)
            {
                if (Script.Collider.enabled)
                    Move(_currentMoveDirection);
                return false;
            }

            // The base unit update runs before the DisableAI check, so disabled animals still get
            // it and only the AI is skipped.
            base.Update();

            if (DisableAI) return false;

            return true;
        }

        public void Update()
        {
            if (!ShouldProceedWithUpdate()) return;

            // The foot IK component is toggled by the local player's distance: off beyond 75
            // units, on within.
            if (_grounder != null && g.LocalState != null && g.Player != null)
            {
                if (Vector3.Distance(g.Player.GetRootEntity().Position, Position) > 75f)
                {
                    _grounder.enabled = false;
                }
                else
                {
                    _grounder.enabled = true;
                }
            }

            if (_aiImpl == AIImplementation.BehaviourTree)
            {
                MoveDirection = _desiredMoveDirection;

                // An empty tree (for example after finishing) restarts from the root selector
                // before it is ticked.
                if (_behaviourTree.IsEmpty())
                    _behaviourTree.Start(_rootSelector);

                _behaviourTree.Tick();

                Vector3 terrainSlope;
                TerrainUtil.IsSolidGround(Transform.position, out terrainSlope);

                // Speed is DesiredSpeed × MaxMoveSpeed × SPEED_FACTOR/100, floored at 0; for
                // example 0.5 × 4 × 80/100 gives 1.6.
                float currentDesiredSpeed = DesiredSpeed * MaxMoveSpeed * Mathf.Max(0.0f, GetAttributeValue(UnitAttribute.SPEED_FACTOR) / MAX_STAT_VALUE);

                Vector3 desiredDirection = MoveDirection;
                

                // EVADE OBSTACLES
                Ray obstacleDetectionRay = new Ray(Script.FrontTransform.position, Transform.forward);
                RaycastHit obstacleHit;
                // Three 1-unit rays from the front, front-left and front-right probe the
                // static-interactive mask, and the first hit decides the turn.
                if (Physics.Raycast(obstacleDetectionRay, out obstacleHit, 1f, g.Constant.MaskAllStaticInteractive))
                {
                    // A centre hit turns the heading -30° about up, which in Unity's convention is
                    // a turn to the left.
                    Quaternion rotationDelta = Quaternion.AngleAxis(-30, Vector3.up);

                    // On consecutive hit frames the turn is applied to last frame's heading, so it
                    // accumulates: 30°, then 60°, and so on, until the rays clear.
                    if (_wasEvadingObstacleLastFrame)
                        desiredDirection = _lastMoveDirection;

                    desiredDirection = rotationDelta * desiredDirection;

                    _wasEvadingObstacleLastFrame = true;
                }
                else
                {
                    obstacleDetectionRay = new Ray(Script.FrontLeftTransform.position, Transform.forward);
                    if (Physics.Raycast(obstacleDetectionRay, out obstacleHit, 1f, g.Constant.MaskAllStaticInteractive))
                    {
                        Debug.DrawLine(obstacleDetectionRay.origin, obstacleHit.point, Color.red);
                        
                        // A front-left hit turns +30°, to the right and away from the obstacle; a
                        // front-right hit below turns -30°, to the left.
                        Quaternion rotationDelta = Quaternion.AngleAxis(30, Vector3.up);

                        if (_wasEvadingObstacleLastFrame)
                            desiredDirection = _lastMoveDirection;

                        desiredDirection = rotationDelta * desiredDirection;

                        _wasEvadingObstacleLastFrame = true;
                    }
                    else
                    {
                        obstacleDetectionRay = new Ray(Script.FrontRightTransform.position, Transform.forward);
                        if (Physics.Raycast(obstacleDetectionRay, out obstacleHit, 1f, g.Constant.MaskAllStaticInteractive))
                        {
                            Debug.DrawLine(obstacleDetectionRay.origin, obstacleHit.point, Color.yellow);

                            Quaternion rotationDelta = Quaternion.AngleAxis(-30, Vector3.up);

                            if (_wasEvadingObstacleLastFrame)
                                desiredDirection = _lastMoveDirection;

                            desiredDirection = rotationDelta * desiredDirection;

                            _wasEvadingObstacleLastFrame = true;
                        }
                        else
                        {
                            // A clear frame ends evasion, so the next hit starts again from the
                            // requested heading.
                            _wasEvadingObstacleLastFrame = false;
                        }
                    }
                }
                // EVADE OBSTACLES

                UpdateMoveDirection(desiredDirection);

                Vector3 startPos = Script.FrontTransform.position;

                Debug.DrawRay(startPos, this._currentMoveDirection, Color.red);

                // The heading is turn-limited before the speed is eased, and both are set before
                // Move uses them.
                UpdateMoveSpeed(currentDesiredSpeed);

                Vector3 prevPos = Transform.position;
                // The position is recorded before the move, so the distance actually travelled can
                // be measured afterwards.
                CollisionFlags flags = Move(_currentMoveDirection);

                float desiredDistance = 0;
                if (_motionType == MotionType.Walking
                    || _motionType == MotionType.Swimming)
                {
                    // Walking and swimming compare only horizontal travel, so gravity or bobbing
                    // does not count as speed.
                    desiredDistance = VectorUtil.FlatDistance(prevPos, Transform.position);
                }
                else
                {
                    desiredDistance = Vector3.Distance(prevPos, Transform.position);
                }

                float maxDistnace = Time.deltaTime * MaxMoveSpeed;

                // The animation speed is the smaller of achieved/maximum distance and
                // current/maximum speed. At max 4 and dt 0.02 the cap is 0.08: moving 0.04 gives
                // 0.5, and a speed of 3 gives 0.75, so the result is 0.5.
                OnTargetSpeedChanged(Mathf.Min(desiredDistance / maxDistnace, _currentMoveSpeed / MaxMoveSpeed));

                // When the speed has settled exactly at 0, the animation is forced to 0 as well.
                if (_currentMoveSpeed == 0)
                    OnTargetSpeedChanged(0);

                LookAtDirection(_currentMoveDirection, flags, terrainSlope);

                // The tree branch writes the transform back to Position after every move, with no
                // blocked check.
                Position = Transform.position;

                UpdateHistoryPosition();
            }
            else
            {
                Vector3 terrainSlope;
                // Off solid ground, the animal probes 0.3 units behind; if that is not solid
                // either it does nothing this frame.
                if (!TerrainUtil.IsSolidGround(Transform.position, out terrainSlope))
                {
                    if (!TerrainUtil.IsSolidGround(Transform.position - Transform.forward * 0.3f, out terrainSlope))
                        return;

                    // With solid ground behind, it backs up and lifts at 20% of max speed, then
                    // ends the frame.
                    _currentMoveSpeed = MaxMoveSpeed * 0.2f;
                    Move(-Transform.forward + Vector3.up);
                    return;
                }

                // True on 0.1 s sample frames; it gates the neighbour, manager and visibility
                // updates below and is passed to the behaviour.
                bool justSavedPos = UpdateHistoryPosition();

                bool stuckByOtherAnimalOrPlayer;
                float speedRatio;
                // Scans players first, so the nearest-player fields, speed ratio and hold flag are
                // current for the behaviour and the steering below.
                HandlePlayersInNeighbourhood(out stuckByOtherAnimalOrPlayer, out speedRatio);

                FindNearFires();
                UpdateLOD();

                UpdatePathFinding();

                // The FSM behaviour decides MoveSpeed and MoveDirection from the state gathered
                // above.
                Behaviour.Update(justSavedPos);

                // Vigilance time counts only in calm states; sleeping, furious attack and flight
                // reset it.
                if (AIState == YFSM.States.Sleep || AIState == YFSM.States.FuriousAttack || AIState == YFSM.States.Flee)
                {
                    _timeOfSafeVigilanceH = 0;
                }
                else
                {
                    _timeOfSafeVigilanceH += YTime.GameDt;
                }

                _stuck = false;

                if (justSavedPos)
                {
                    // Neighbour search and manager position updates run only on history-save
                    // frames, about ten times a second.
                    HandleUnitsInNeighbourhood();

                    AnimalManager.UpdatePosition(this);

                    if (_nearestPlayer != null && _nearestPlayerDistance < 30f)
                    {
                        // The ray starts slightly above and behind the animal's origin and stops
                        // at the player distance; any building in between hides the player.
                        _nearestPlayerIsVisible = !Physics.Raycast(new Ray(Transform.position + Vector3.up * 0.1f - Transform.forward * 0.1f, NearestPlayerPosition - Transform.position), _nearestPlayerDistance, g.Constant.LayerBuildingsMask);
                    }
                    else
                    {
                        _nearestPlayerIsVisible = false;
                    }
                }


                // Speed combines the player-proximity ratio, the behaviour's 0..1 speed, the
                // prototype maximum and SPEED_FACTOR/100 (floored at 0); for example 0.5 × 1 × 6 ×
                // 100/100 gives 3.
                float desiredSpeed = speedRatio * Behaviour.MoveSpeed * MaxMoveSpeed * Mathf.Max(0.0f, GetAttributeValue(UnitAttribute.SPEED_FACTOR) / MAX_STAT_VALUE);

                Vector3 desiredDirection = Behaviour.MoveDirection;


                Ray obstacleDetectionRay = new Ray(Script.FrontLeftTransform.position, Transform.forward);
                RaycastHit obstacleHitInfo;
                // The FSM path has only side rays: a left hit turns the heading +90° (right), and
                // a right hit turns it -90° (left).
                if (Physics.Raycast(obstacleDetectionRay, out obstacleHitInfo, 1f, g.Constant.MaskAllStaticInteractive))
                {
                    Quaternion rotationDelta = Quaternion.AngleAxis(90, Vector3.up);
                    desiredDirection = rotationDelta * desiredDirection;
                }
                else
                {
                    obstacleDetectionRay = new Ray(Script.FrontRightTransform.position, Transform.forward);
                    if (Physics.Raycast(obstacleDetectionRay, out obstacleHitInfo, 1f, g.Constant.MaskAllStaticInteractive))
                    {
                        Quaternion rotationDelta = Quaternion.AngleAxis(-90, Vector3.up);
                        desiredDirection = rotationDelta * desiredDirection;
                    }
                }


                // Heading and speed ease toward the targets first, so the step check and Move
                // below use the limited values.
                UpdateMoveDirection(desiredDirection);
                UpdateMoveSpeed(desiredSpeed);

                // Keeps the behaviour's requested heading, before obstacle rotation, as the public
                // MoveDirection.
                _desiredMoveDirection = Behaviour.MoveDirection;
                Vector3 desiredMoveDirInternal = this._currentMoveDirection;

                _stuck = false;

                // Step by external decision
                Vector3 stepCheckVector = this._currentMoveDirection * Time.deltaTime * _currentMoveSpeed;
                // The check tests one frame's travel from the front; tiny vectors (squared length
                // 0.00001 or less) never mark the animal stuck.
                if (!IsSafeToStep(Script.FrontTransform.position, stepCheckVector) && stepCheckVector.sqrMagnitude > 0.00001f)
                {
                    _stuck = true;
                }

                // Stuck or held by a player, the animal keeps calling Move with a zero heading, so
                // gravity still applies.
                if (_stuck || stuckByOtherAnimalOrPlayer)
                {
                    desiredMoveDirInternal.x = 0;
                    desiredMoveDirInternal.z = 0;
                    desiredMoveDirInternal.y = 0;
                }

                Vector3 prevPos = Transform.position;
                CollisionFlags flags = Move(desiredMoveDirInternal);

                float desiredDistance = 0;
                if (_motionType == MotionType.Walking
                    || _motionType == MotionType.Swimming)
                {
                    desiredDistance = VectorUtil.FlatDistance(prevPos, Transform.position);
                }
                else
                {
                    desiredDistance = Vector3.Distance(prevPos, Transform.position);
                }

                float maxDistnace = Time.deltaTime * MaxMoveSpeed;

                OnTargetSpeedChanged(Mathf.Min(desiredDistance / maxDistnace, _currentMoveSpeed / MaxMoveSpeed));

                bool isBlocked = false;
                // Blocked detection runs only while the animal is trying to move.
                if (_currentMoveSpeed != 0
                    && desiredMoveDirInternal != Vector3.zero)
                {
                    // Fliers and divers compare full 3D distance to history entry 4, and other
                    // animals compare flat distance.
                    float distance = Prototype.CanFly || Prototype.CanDive
                        ? Vector3.Distance(GetHistoryPosition(4), Transform.position)
                        : VectorUtil.FlatDistance(GetHistoryPosition(4), Transform.position);

                    // Blocked means little progress since that history entry (under 0.05 × desired
                    // speed) and almost none this frame (under 0.01); for example at desired speed
                    // 3 the limit is 0.15.
                    if (distance < 0.05f * desiredSpeed && desiredDistance < 0.01f)
                    {
                        isBlocked = true;

                        // On a side collision the first response is to raise the slope limit to
                        // 1.5x, once, saving the original value.
                        if ((flags & CollisionFlags.Sides) != 0 && !_improvedSlopeLimit)
                        {
                            _improvedSlopeLimit = true;
                            _defaultSlopeLimit = Script.Controller.slopeLimit;
                            Script.Controller.slopeLimit *= 1.5f;
                        }
                        else
                        {
                            // Otherwise, with the slope already raised or with no side contact,
                            // the animal is marked stuck and may try to jump.
                            _stuck = true;

                            // A jump needs ground contact, resting gravity (negative) and a speed
                            // above 0.1; any other case cancels the pending jump timer.
                            if ((flags & CollisionFlags.Below) != 0 && _currentGravitySpeed < 0 && _currentMoveSpeed > 0.1f)
                            {
                                if (!_canJumpTimer.IsRunning())
                                {
                                    // The jump fires only after 0.2 s of continuous blocking, and
                                    // the timer stops after each attempt.
                                    _canJumpTimer.Start(0.2f);
                                }

                                if (_canJumpTimer.HasExpired())
                                {
                                    if (Behaviour.CanJump && _nearestPlayerDistance > 1f)
                                    {
                                        // Launch speed is sqrt(2 × JumpHeight × gravity); for
                                        // example 0.8 and 10 give 4.
                                        _currentGravitySpeed = Mathf.Sqrt(2 * Prototype.JumpHeight * g.Constant.Gravity);
                                    }

                                    _canJumpTimer.Stop();
                                }
                            }
                            else
                            {
                                _canJumpTimer.Stop();
                            }
                        }
                    }
                }

                // Once unblocked, the jump timer is cancelled, the slope limit restored, and only
                // then is the new position committed.
                if (!isBlocked)
                {
                    _canJumpTimer.Stop();
                    if (_improvedSlopeLimit)
                    {
                        _improvedSlopeLimit = false;
                        Script.Controller.slopeLimit = _defaultSlopeLimit;
                    }

                    // While blocked, Position is not updated from the transform.
                    Position = Transform.position;
                }

                // Stuck or stationary animals show a zero animation speed, which overrides the
                // ratio reported above.
                if (_stuck || _currentMoveSpeed == 0)
                    OnTargetSpeedChanged(0);

                WorldEngine engine = World.Engine;
                TerrainBlock groundBlock = engine.GetBlockFromWorldPosition(Transform.position);
                // Refreshes the voxel types at the base and one voxel above; fill below 0.01
                // counts as empty. Move's diving rules read the base type.
                if (groundBlock != null)
                {
                    VectorI3 groundBlockPosition = groundBlock.GetVoxelFromWorldPosition(Transform.position);
                    byte bType = 0;
                    float bFloat = 0;
                    groundBlock.GetByteAndFloat(groundBlockPosition.x, groundBlockPosition.y, groundBlockPosition.z, ref bType, ref bFloat, true);
                    _currentVoxelType = bFloat < 0.01f ? VoxelTypes.TRANSLUCENT : engine.Palette.GetType(bType);

                    groundBlock.GetByteAndFloat(groundBlockPosition.x, groundBlockPosition.y + 1, groundBlockPosition.z, ref bType, ref bFloat, false);
                    _currentVoxelTypeAboveAnimal = bFloat < 0.01f ? VoxelTypes.TRANSLUCENT : engine.Palette.GetType(bType);
                }

                if (AIState != YFSM.States.Sleep)
                {
                    // When the animal has barely moved since history entry 4 (under 0.1), it faces
                    // where the behaviour wants to go, not along its blocked heading.
                    if (Vector3.Distance(GetHistoryPosition(4), Transform.position) < 0.1f)
                    {
                        LookAtDirection(Behaviour.MoveDirection, flags, terrainSlope);
                    }
                    else
                    {
                        LookAtDirection(_currentMoveDirection, flags, terrainSlope);
                    }
                }
            }
        }

        void IncreaseHunger() {
            // Hunger grows by 10 per game-time unit, capped at 100; for example a GameDt of 0.5
            // adds 5.
            _hunger = Mathf.Min(_hunger + YTime.GameDt * LOD1_PLAYER_DISTANCE, MAX_STAT_VALUE);
        }

        CollisionFlags Move(Vector3 desiredDirection)
        {
            // The horizontal displacement is heading × dt × current speed; each motion type then
            // decides the vertical part.
            Vector3 desiredMove = desiredDirection * Time.deltaTime * _currentMoveSpeed;

            switch (_motionType)
            {
                case MotionType.Walking:
                    // Walking replaces the vertical part with gravity, so any vertical component
                    // of the heading is ignored.
                    desiredMove.y = _currentGravitySpeed * Time.deltaTime; // apply gravity
                    break;
                case MotionType.Swimming:
                    desiredMove.y = 0.0f; // let swimming vector to be set by AI
                    break;
                case MotionType.Diving:
                    // A stuck diver outside empty voxels sinks at 10 units per second to get under
                    // walls and trees.
                    if (_stuck && CurrentVoxelType != VoxelTypes.TRANSLUCENT)
                    {
                        desiredMove.y = -10f * Time.deltaTime;      // over walls, trees
                    }
                    break;
            }

            // Any non-positive SPEED_FACTOR replaces the whole move with the pull toward a trap,
            // which is zero if no trap effect qualifies.
            if (GetAttributeValue(UnitAttribute.SPEED_FACTOR) <= 0)
            {
                desiredMove = SnapByTrap();
            }

            MoveVector = desiredMove;
            // The controller resolves collisions; the returned flags drive the gravity update here
            // and the blocked and alignment logic in Update.
            CollisionFlags ret = CharacterController.Move(desiredMove);

            // apply gravity only for walking animal
            if (_motionType == MotionType.Walking)
            {
                // In the air, gravity speed drops by 10 per second; on ground contact it is held
                // at no less than -1, which keeps the controller pressed to slopes.
                if ((ret & CollisionFlags.Below) == 0)
                {
                    _currentGravitySpeed += Time.deltaTime * -10f;
                }
                else
                {
                    _currentGravitySpeed = Mathf.Max(-1f, _currentGravitySpeed);
                }
            }
            else
            {
                // Every motion type other than walking discards vertical speed.
                _currentGravitySpeed = 0;
            }

            if (_motionType == MotionType.Diving)
            {
                // A stuck diver in an empty voxel is lifted directly by dt per frame (1 unit per
                // second), bypassing the controller.
                if (CurrentVoxelType == VoxelTypes.TRANSLUCENT
                    && _stuck)
                {
                    Transform.position = new Vector3(Transform.position.x, Transform.position.y + Time.deltaTime, Transform.position.z);
                }
            }
            return ret;
        }

        Vector3 SnapByTrap()
        {
            Vector3 snapVector = Vector3.zero;

            for (int i = 0; i < _statusEffects.Count; ++i )
            {
                UnitStatusEffectInstance statusEffect = _statusEffects[i];

                if (statusEffect.Attribute == UnitAttribute.SPEED_FACTOR)
                {
                    // Only the first SPEED_FACTOR effect below -1000 pulls; later ones are ignored
                    // because of the break.
                    if (statusEffect.Mod < -1000f)
                    {
                        Entity sourceEntity = g.World.GetEntity(statusEffect.SourceEntity);
                        snapVector = sourceEntity.Position - Position;
                        // The pull points at the trap's source entity and is capped at 0.5 per
                        // call; for example 2 units away gives 0.5, and 0.3 gives 0.3.
                        float magnitude = Mathf.Min(0.5f, snapVector.magnitude);
                        snapVector.Normalize();
                        snapVector *= magnitude;
                        break;
                    }
                }
            }

            return snapVector;
        }

        Vector3 StartFlocking(Vector3 plannedDirection, ref float desiredSpeed)
        {
            if (AIState == YFSM.States.Sleep)
                return plannedDirection;

            int reactionTime = (int)Prototype.ReactionTime;
            float chaseDistanceSqr = Prototype.Behaviour.Attack.chaseStopDistance * Prototype.Behaviour.Attack.chaseStopDistance;

            Vector3 moveVector = plannedDirection;
            Vector3 midPoint = Position;
            Vector3 avoidancePoint = Position;
            int avoidancePointWeight = 1;

            Animal otherAnimal;

            // vector differences wiht other species
            for (int i = 0; i < _differentSpeciesInNeighbourhood.Count; ++i)
            {
                otherAnimal = _differentSpeciesInNeighbourhood[i];

                if (Vector3.SqrMagnitude(otherAnimal.GetHistoryPosition(reactionTime) - Position) < chaseDistanceSqr)
                {
                    avoidancePoint += otherAnimal.GetHistoryPosition(reactionTime);
                    avoidancePointWeight++;
                }
            }
            // vector differences wiht other species

            // vector differences wiht same species
            for (int i = 0; i < _sameSpeciesInNeighbourhood.Count; ++i)
            {
                otherAnimal = _sameSpeciesInNeighbourhood[i];

                if (Vector3.SqrMagnitude(otherAnimal.GetHistoryPosition(reactionTime) - Position) < chaseDistanceSqr)
                {
                    avoidancePoint += otherAnimal.GetHistoryPosition(reactionTime);
                    avoidancePointWeight++;
                }

                if (otherAnimal.AIState != AIState)
                    continue;

                moveVector += otherAnimal._currentMoveDirection;
                midPoint += otherAnimal.GetHistoryPosition(reactionTime);
            }

            moveVector /= (_sameSpeciesInNeighbourhood.Count + 1);
            midPoint /= (_sameSpeciesInNeighbourhood.Count + 1);
            // vector differences wiht same species

            avoidancePoint /= avoidancePointWeight;

            Vector3 cohensionVector = midPoint - Position;
            Vector3 separationVector = Position - avoidancePoint;
            float proximityDependacy = 1f - separationVector.sqrMagnitude / chaseDistanceSqr;

            if (_motionType == MotionType.Walking)
            {
                moveVector.y = 0f;
                cohensionVector.y = 0f;
                separationVector.y = 0f;
            }

            if (!IsInFlockingState())
            {
                moveVector = plannedDirection;
                cohensionVector = Vector3.zero;
            }

            if (proximityDependacy < 0.95f && desiredSpeed < 0.05f)
            {
                desiredSpeed = Mathf.Min(0.3f, MaxMoveSpeed);
            }

            Vector3 flockingVector = (
                AnimalManager.AlignementWeight * moveVector.normalized +
                AnimalManager.SeparationWeight * proximityDependacy * separationVector.normalized +
                AnimalManager.CohesionWeight * cohensionVector.normalized).normalized;

            return flockingVector;
        }

        bool IsInFlockingState()
        {
            foreach (YFSM.States state in Prototype.Behaviour.FlockingStates)
            {
                if (state == AIState)
                    return true;
            }

            return false;
        }

        void HandlePlayersInNeighbourhood(out bool stuckByOtherAnimalOrPlayer, out float speedRatio)
        {
            // Defaults: not held, full speed; each player in range can overwrite the ratio, so the
            // last one in the list within range decides it.
            stuckByOtherAnimalOrPlayer = false;
            speedRatio = 1f;

            // Both thresholds are squared distances. With chaseStopDistance 4 they are 16.8 and
            // 25.6, about 4.1 and 5.06 units.
            float soulSlowdownDistMin = Prototype.Behaviour.Attack.chaseStopDistance * Prototype.Behaviour.Attack.chaseStopDistance * 1.05f;
            float soulSlowdownDistMax = Prototype.Behaviour.Attack.chaseStopDistance * Prototype.Behaviour.Attack.chaseStopDistance * 1.6f;
            float nearestPlayerDist = float.MaxValue;

            _nearestPlayer = null;

            List<Player> players = g.PlayersAsList;
            for (int i = 0; i < players.Count; ++i)
            {
                Player player = players[i];

                // Players with the ignore skill and dead players are invisible to the scan and
                // never count as nearest.
                if (player.HasPassiveSkill(PlayerAttribute.IGNORED_BY_ANIMALS) || !player.IsAlive)
                    continue;

                // Uses the reaction-delayed position from GetPlayerPosition, so slow-reacting
                // animals respond to where the player was.
                float distSqr = Vector3.SqrMagnitude(GetPlayerPosition(player) - Transform.position);

                if (distSqr < nearestPlayerDist)
                {
                    _nearestPlayer = player;
                    nearestPlayerDist = distSqr;
                }

                Vector3 dirToPlayer = player.Position - Transform.position; dirToPlayer.y = 0;

                // Within the outer ring, a visible moving player sets the ratio to the player's
                // speed over max (capped at 1).
                if (distSqr < soulSlowdownDistMax)
                {
                    if (_nearestPlayerIsVisible)
                    {
                        if (player.IsMoving())
                        {
                            speedRatio = Mathf.Min(player.MoveSpeed / MaxMoveSpeed, 1.0f);
                        }
                        else
                        {
                            HeatSourceModule heatSourceModule = player.ActiveItem != null ? player.ActiveItem.Object.GetModule<HeatSourceModule>() : null;

                            // A still, visible player without an open fire (or any player when the
                            // animal is aggressive enough) ramps the ratio linearly; for example
                            // distSqr 21.2 with the thresholds above gives (21.2-16.8)/8.8 = 0.5.
                            if (heatSourceModule == null || !heatSourceModule.Model.IsOpenFire || Aggressivity >= Prototype.Behaviour.Aggressivity.AggressivityThreshold)
                                speedRatio = (distSqr - soulSlowdownDistMin) / (soulSlowdownDistMax - soulSlowdownDistMin);
                        }
                    }

                    // Inside the inner ring and within 60° of the animal's facing, the player
                    // holds it still unless an open fire scares a non-aggressive animal.
                    if (Vector3.Angle(Transform.forward, dirToPlayer) < 60.0f && distSqr < soulSlowdownDistMin)
                    {
                        HeatSourceModule heatSourceModule = player.ActiveItem != null ? player.ActiveItem.Object.GetModule<HeatSourceModule>() : null;

                        if (heatSourceModule == null || !heatSourceModule.Model.IsOpenFire || Aggressivity >= Prototype.Behaviour.Aggressivity.AggressivityThreshold)
                        {
                            stuckByOtherAnimalOrPlayer = true;
                            speedRatio = 0f;
                        }
                    }
                }
            }
            // With no counted player the distance becomes sqrt(float.MaxValue), which makes
            // IsAnyPlayerActive false.
            float newPlayerDistance = Mathf.Sqrt(nearestPlayerDist);

            _nearestPlayerDistanceDeltaLastFrame = newPlayerDistance - _nearestPlayerDistance;
            _nearestPlayerDistance = newPlayerDistance;
        }

        /// <summary>
        /// Updates distances to nearby units.
        /// </summary>
        public void HandleUnitsInNeighbourhood()
        {
            
            // The manager fills the shared list with animals within 7 units; the split below
            // rebuilds the species lists from scratch each time.
            AnimalManager.SphereCast(Transform.position, 7f, _animalsInNeighbourhood);
            Animal animal = null;

            _sameSpeciesInNeighbourhood.Clear();
            _differentSpeciesInNeighbourhood.Clear();

            for (int i = 0; i < _animalsInNeighbourhood.Count; ++i)
            {
                animal = _animalsInNeighbourhood[i];
                // The animal finds itself in the cast, so it is skipped by Uid.
                if (animal.Uid == Uid)
                    continue;

                if (animal.Prototype.ID == Prototype.ID)
                    _sameSpeciesInNeighbourhood.Add(animal);
                else
                    _differentSpeciesInNeighbourhood.Add(animal);

            }
        }

        void UpdateMoveSpeed(float desiredSpeed)
        {
            if (desiredSpeed == 0)
            {
                if (!_startStoppingRapidlyTimer.IsRunning())
                {
                    _startStoppingRapidlyTimer.Start(0.1f);
                }
                else if (_startStoppingRapidlyTimer.HasExpired())
                {
                    // On the rapid-stop path the gap closes by dt × 30 per frame, and anything
                    // under 0.01 snaps to exactly 0.
                    _currentMoveSpeed = Mathf.Lerp(_currentMoveSpeed, desiredSpeed, Time.deltaTime * 30);

                    if (_currentMoveSpeed < 0.01f)
                        _currentMoveSpeed = 0;

                    return;
                }
            }

            _startStoppingRapidlyTimer.Stop();

            // Normal easing closes dt × 3 of the gap per frame; for example from 0 toward 4 at dt
            // 0.02 gives 0.24 on the first frame.
            _currentMoveSpeed = Mathf.Lerp(_currentMoveSpeed, desiredSpeed, Time.deltaTime * 3f);
        }

        void UpdateMoveDirection(Vector3 desiredDirection)
        {
            // A zero target stops the heading at once, and starting from zero adopts the target
            // instantly; only changes between two nonzero headings are rate-limited.
            if (desiredDirection == Vector3.zero)
                _currentMoveDirection = Vector3.zero;
            else if (_currentMoveDirection == Vector3.zero)
                _currentMoveDirection = desiredDirection;
            else
            {

                float angleDiff = Vector3.Angle(_currentMoveDirection, desiredDirection);
                // Turning is capped at MaxAngularSpeed × dt degrees per frame; for example 180 and
                // 0.02 give 3.6°.
                float maxDelta = Prototype.MaxAngularSpeed * Time.deltaTime;

                if (angleDiff > maxDelta)
                    angleDiff = maxDelta;
                else if(angleDiff < -maxDelta)
                    angleDiff = -maxDelta;

                // Rotates about the axis perpendicular to both headings; when they are parallel or
                // opposite that axis is zero.
                _currentMoveDirection = Quaternion.AngleAxis(angleDiff, Vector3.Cross(_currentMoveDirection, desiredDirection)) * _currentMoveDirection;
            }

            // Stored for the evasion code in the tree branch, which builds on it when it hits
            // obstacles on consecutive frames.
            _lastMoveDirection = _currentMoveDirection;
        }

        Vector3 LookAtDirection(Vector3 TargetLook, CollisionFlags flags, Vector3 groundNormal)
        {
            // Only the horizontal heading counts for facing, and a zero heading leaves the
            // rotation untouched.
            TargetLook.y = 0;

            if (TargetLook != Vector3.zero)
            {
                // Grounded animals with AlignWithTerrain tilt to the given ground vector,
                // projecting the heading onto its plane.
                if ((flags & CollisionFlags.Below) > 0 && Prototype.AlignWithTerrain)
                {
                    Vector3 normal = groundNormal;
                    Vector3 newForward = TargetLook - Vector3.Dot(TargetLook, normal) * normal;
                    
                    // Eases a fraction dt × 5 of the way per frame, then zeroes roll so only pitch
                    // and yaw follow the terrain.
                    Vector3 orientation = Quaternion.Slerp(Transform.rotation, Quaternion.LookRotation(newForward, normal), Time.deltaTime * 5f).eulerAngles;
                    orientation.z = 0;
                    
                    Transform.eulerAngles = orientation;

                    return Transform.forward;
                }

                // Otherwise the animal turns upright toward the heading, with the same easing.
                Transform.rotation = Quaternion.Slerp(Transform.rotation, Quaternion.LookRotation(TargetLook, Vector3.up), Time.deltaTime * 5f);
                return Transform.forward;
            }

            return TargetLook;
        }

        public MotionType CurrentMotionType { get { return _motionType; } set { _motionType = value; } }

        public VoxelTypes CurrentVoxelType { get { return _currentVoxelType; } }

        public VoxelTypes CurrentVoxelTypeAboveAnimal { get { return _currentVoxelTypeAboveAnimal; } }

        public float PlayerDistanceDeltaLastFrame { get { return _nearestPlayerDistanceDeltaLastFrame; } }
        public Player NearestPlayer { get { return _nearestPlayer; } }
        public bool NearestPlayerIsVisible
        {
            get { return _nearestPlayerIsVisible; }
        }

        public bool IsInWater
        {
            get
            {
                // Water is detected at the front of the body: the voxel there or the one above
                // must be fluid, with fill below 0.01 counting as empty.
                WorldEngine engine = World.Engine;
                Vector3 position = Script.FrontTransform.position;
                TerrainBlock groundBlock = engine.GetBlockFromWorldPosition(position);
                VectorI3 groundBlockPosition = groundBlock.GetVoxelFromWorldPosition(position);
                byte bType = 0;
                float bFloat = 0;
                groundBlock.GetByteAndFloat(groundBlockPosition.x, groundBlockPosition.y, groundBlockPosition.z, ref bType, ref bFloat, false);
                VoxelTypes type = bFloat < 0.01f ? VoxelTypes.TRANSLUCENT : engine.Palette.GetType(bType);

                if (type == VoxelTypes.FLUID)
                    return true;

                groundBlock.GetByteAndFloat(groundBlockPosition.x, groundBlockPosition.y + 1, groundBlockPosition.z, ref bType, ref bFloat, false);
                type = bFloat < 0.01f ? VoxelTypes.TRANSLUCENT : engine.Palette.GetType(bType);

                return type == VoxelTypes.FLUID;
            }
        }

        public bool ShouldFollowPlayer { get; set; }

        /// <summary>
        /// Only the Uid is stored, so the getter resolves the player again on each read and gives
        /// null once they leave the world.
        /// </summary>
        Yuid _playerToFollowUid;
        public Player PlayerToFollow
        {
            get { Player p; g.World._players.TryGetValue(_playerToFollowUid, out p); return p; }
            set { _playerToFollowUid = value != null ? value.Uid : Yuid.Empty; }
        }

        Vector3 GetPlayerPosition(Player player)
        {
            // Non-instant reaction times read the player's history, with the enum's integer value
            // used as the history index.
            if (Prototype.ReactionTime == AnimalReactionTime.INSTANT)
            {
                return player.Position;
            }

            return player.GetHistoryPosition((int)Prototype.ReactionTime);
        }

        public Vector3 NearestPlayerPosition
        {
            get
            {
                // With no nearest player a far-off point is returned, so distance checks against
                // it fail naturally.
                if (_nearestPlayer == null)
                    return new Vector3(10000, 10000, 10000);

                return GetPlayerPosition(_nearestPlayer);
            }
        }

        public bool IsAnyPlayerActive
        {
            // True when a counted player was found; with none, PlayerDistance stays far above
            // 10000.
            get { return _nearestPlayerDistance < 10000f; }
        }
        public float PlayerDistance
        {
            get { return _nearestPlayerDistance; }
        }

        public float PlayerMoveDistance
        {
            get
            {
                WorldEngine engine = World.Engine;

                // Fliers and divers perceive the player only if the player's (delayed) position is
                // inside fluid; otherwise, or with no loaded block there, the distance is
                // float.MaxValue.
                switch (_motionType)
                {
                    case MotionType.Diving:
                    case MotionType.Flying:
                        TerrainBlock groundBlock = engine.GetBlockFromWorldPosition(NearestPlayerPosition);
                        if (groundBlock == null)
                            return float.MaxValue;
                        VectorI3 groundBlockPosition = groundBlock.GetVoxelFromWorldPosition(NearestPlayerPosition);
                        if (engine.Palette.GetType(groundBlock.GetByte(groundBlockPosition.x, groundBlockPosition.y, groundBlockPosition.z, true)) == VoxelTypes.FLUID)
                        {
                            return PlayerDistance;
                        }
                        else
                        {
                            return float.MaxValue;
                        }
                    // Ground and water-surface animals ignore flying players more than 3 units
                    // above them, and otherwise use horizontal distance.
                    case MotionType.Walking:
                    case MotionType.Swimming:
                        // do not perceive flying players far away
                        if (NearestPlayer != null && NearestPlayer.IsFlying)
                        {
                            // far away from ground, do not notive walking animals, unless the guy is tall flyer :)
                            if (NearestPlayer.Position.y - Position.y > 3)
                                return float.MaxValue;
                        }

                        // standard land animals
                        return FlatPlayerDistance;
                }

                return PlayerDistance;
            }
        }
        public float FlatPlayerDistance
        {
            get
            {
                // Horizontal distance to the nearest player's delayed position; float.MaxValue
                // when there is none or they are dead.
                if (_nearestPlayer == null || !_nearestPlayer.IsAlive)
                    return float.MaxValue;

                Vector3 nearest = NearestPlayerPosition;
                Vector3 current = Transform.position;

                nearest.y = 0;
                current.y = 0;

                return Vector3.Distance(nearest, current);
            }
        }

        public float SpawnDistance
        {
            // Flat distance, so height differences from terrain do not count toward straying from
            // the spawn point.
            get { return VectorUtil.FlatDistance(SpawnPosition, Transform.position); }
        }
        public void Respawn()
        {
            // Seeds the history timer with a random 0–0.1 s, so animals respawned together do not
            // all sample on the same frame.
            _timeFromLastHistoryPositionSave = UnityEngine.Random.value / LOD1_PLAYER_DISTANCE;
        }

        public void StopAnimal()
        {
            // Only the animator's move parameter is zeroed; the movement speed fields are left
            // alone.
            Script.Animation.m_Animator.SetFloat(AnimatorNameHash.MOVE, 0);
        }

        public void CalmAnimal()
        {
            Script.Animation.PlayAwareAnim(false);
            Script.Animation.PlayIntimidateAnim(false);
            Script.Animation.m_Animator.SetBool(CAnimalAnimation.AnimationKey.SWIM, false);
            Script.Animation.PlayEatingAnim(false);
        }

        protected override void HandleDeath(DamageInstance damageInstance)
        {
            // Callbacks for destroyed animal
            HandleEvent("AnimalDeath", null);
            // Detaches the handlers OnGOAssigned added, so a dead animal no longer refreshes
            // hints.
            OnAIStateChanged -= new Action<YFSM.States, YFSM.States>(OnUpdateState);
            OnNameUpdate -= UpdateHint;
            OnHPUpdate -= UpdateHint;

            // Special case render state translation
            if (_motionType == MotionType.Flying)
                _motionType = MotionType.Walking;

            // Animation cleanup runs only if the script still exists, before the entity is
            // despawned and the death reported.
            if (Script)
            {

                Script.Animation.PlayAwareAnim(false);
                Script.Animation.PlayDiggingAnim(false);
                Script.Animation.PlayAttack1Anim(false);
                Script.Animation.PlayAttack2Anim(false);
                Script.Animation.PlayAttack3Anim(false);
                Script.OnAnimalDeath();
            }

            // Despawn animal
            World.EntityDespawned(this);
            Analytics.ReportAnimalDeath(this, damageInstance.Source);
        }

        protected override Type GetAttachedScriptType()
        {
            return typeof(CAnimalScript);
        }

        protected override void Initialize(EntityPrototype a, bool beingAlreadyInWorldIsOk = false)
        {
            base.Initialize(a, beingAlreadyInWorldIsOk);

            // The prefab is set to the prototype's first world prefab after base initialisation.
            Prefab = ((AnimalPrototype)a).WorldPrefabs[0];
        }

        /// <summary>
        /// Gets or sets the current path bread index; only for debugging
        /// </summary>
        public int DebugCurrentBreadID { get; set; }

        /// <summary>
        /// A search is pending from a successful FindPath until UpdatePathFinding delivers its
        /// result.
        /// </summary>
        public bool IsSearchingPath { get { return _currentPathFind != null; } }

        void UpdatePathFinding()
        {
            if (_currentPathFind == null)
                return;

            // Each frame advances the search by at most 2 ms, and nothing is delivered while it is
            // still searching.
            PathFinderState state = _currentPathFind.Find(DEFAULT_PATH_FIND_QUANTUM_MS);
            if (state == PathFinderState.Searching)
                return;

            YPathToFollow result = null;
            // A failed search delivers null; otherwise the world-space breadcrumbs are copied into
            // a new path.
            if (_currentPathFind.State != PathFinderState.Failed)
            {
                result = new YPathToFollow();
                _currentPathFind.GetWorldSpacePath(result._breads);
            }

            // The callback runs before the fields are cleared, so calling FindPath from inside it
            // returns false.
            _currentPathFindCb.Invoke(result);

            // The finder is handed back to PathFinder and the callback cleared, ready for the next
            // FindPath.
            PathFinder.Release(_currentPathFind);
            _currentPathFind = null;
            _currentPathFindCb = default(Callback<YPathToFollow>);
        }

        PathFinder _currentPathFind;
        Callback<YPathToFollow> _currentPathFindCb;

        /// <summary>
        /// Per-frame time budget, in milliseconds, for incremental path search.
        /// </summary>
        const int DEFAULT_PATH_FIND_QUANTUM_MS = 2;

        public bool FindPath(Vector3 worldPosition, Callback<YPathToFollow> onPathFoundCB, PathTypes pathType, int pathVoxelLimit = 5000)
        {
            // Only one search per animal at a time; a second request returns false and its
            // callback is never called.
            if (_currentPathFind != null)
                return false;

            TerrainBlock targetBlock = World.Engine.GetBlockFromWorldPosition(worldPosition);
            
            // These early exits return false without invoking the callback.
            if (targetBlock == null || Transform == null || Script == null)
                return false;

            VectorI3 voxelSpaceDest = targetBlock.GetWorldVoxel(targetBlock.GetVoxelFromWorldPosition(worldPosition));

            if (pathType == PathTypes.GROUND_PATH)
            {
                // Ground paths move the target up to the first voxel in its column filled below
                // 0.5, so the goal lies on the surface rather than inside terrain.
                for (int i = voxelSpaceDest.y; i < targetBlock.Information.BlockSizeY; ++i)
                {
                    if (targetBlock.GetFloat(voxelSpaceDest.x, i, voxelSpaceDest.z, false) < 0.5f)
                    {
                        voxelSpaceDest.y = i;
                        break;
                    }
                }

                for (int i = voxelSpaceDest.y; i > targetBlock.Information.BlockSizeY; --i)
                {
                    if (targetBlock.GetFloat(voxelSpaceDest.x, i, voxelSpaceDest.z, false) < 0.5f)
                    {
                        voxelSpaceDest.y = i;
                        break;
                    }
                }
            }

            Vector3 forward = new Vector3(Transform.forward.x, 0, Transform.forward.z);
            // The start is taken 0.3 units behind the animal along its flattened facing.
            VectorI3 voxelSpaceStart = targetBlock.GetWorldVoxel(targetBlock.GetVoxelFromWorldPosition(Transform.position - forward * 0.3f));

            // The finder is acquired with the 2 ms quantum and a voxel limit, 5000 by default.
            _currentPathFind = PathFinderUtility.AcquireType(targetBlock, voxelSpaceStart, voxelSpaceDest, pathType, DEFAULT_PATH_FIND_QUANTUM_MS, pathVoxelLimit);
            if (_currentPathFind == null)
            {
                // If no finder can be acquired, the callback hears null at once and the call
                // returns false.
                onPathFoundCB.Invoke(null);
                return false;
            }

            _currentPathFindCb = onPathFoundCB;
            return true;
        }

        #region Serialization
        public sealed override void AddToWorld(WorldData world, Entity storage)
        {
            // Storage helper calls bracket the unit's write, and the flag tells the end call
            // whether this call opened the chain.
            bool wasFirstHelperCallInChain = EntityStorageHelperBegin(world);
            AddUnitToWorld(world, storage);
            EntityStorageHelperEnd(world, wasFirstHelperCallInChain);
        }
        #endregion

        #region Assets
        protected override void OnGOAssigned()
        {
            base.OnGOAssigned();
            {
                // Registering in both manager lists makes the animal visible to sphere casts and
                // simulation while it has a game object.
                AnimalManager._activeAnimals.Add(this);
                AnimalManager._animals.Add(this);

                _grounder = Script.GetComponentInChildren<Grounder>();

                // The AI is built once the game object exists, since the FSM and the tree both act
                // on the script and transform.
                OnAnimatorInited();

                // Unsubscribing before subscribing keeps the handlers single when a game object is
                // assigned more than once.
                OnNameUpdate -= UpdateHint;
                OnHPUpdate -= UpdateHint;
                OnAIStateChanged -= OnUpdateState;
                OnNameUpdate += UpdateHint;
                OnHPUpdate += UpdateHint;
                OnAIStateChanged += OnUpdateState;
            }
        }

        void OnUpdateState(YFSM.States state1, YFSM.States state2)
        {
            UpdateHint();
        }

        void UpdateHint()
        {
            CSingleton<ylands.gui.YGUIFloatItemText>.Instance.Refresh();
        }

        protected override void OnGORemoved()
        {
            base.OnGORemoved();
            {
                // Leaves the manager lists when the game object goes, which mirrors OnGOAssigned.
                AnimalManager._activeAnimals.Remove(this);
                AnimalManager._animals.Remove(this);
            }
        }
        #endregion

        #region Spawning

        public static Animal Create(AssetID assetID, Vector3 position, Quaternion orientation, EntityVariantDescriptor variant)
        {
            // Looks up the prototype by asset ID and defers to the prototype overload.
            var animalProto = (AnimalPrototype)g.DB.GetEntity(assetID);
            return Create(animalProto, position, orientation, variant);
        }

        public static Animal Create(AnimalPrototype animalProto, Vector3 position, Quaternion orientation, EntityVariantDescriptor variant)
        {
            // The variant's prefab index is sanitised against the prototype before it is used to
            // pick the world prefab.
            int prefabIndex = EntityUtility.SanitizeEntityPrefabIndex(animalProto, variant.PrefabIndex, true);
            PrefabReference prefab = animalProto.WorldPrefabs[prefabIndex];

            Animal a = (Animal)Entity.Create(animalProto, position, orientation, prefab);
            
            // New animals remember where they appeared and start at the prototype's initial
            // aggressivity.
            a._spawnPosition = position;
            a._aggressivity = animalProto.Behaviour.Aggressivity.InitialAggressivity;

            return a;
        }
        #endregion

        #region Serialization


        protected override DeserializerArray GetDeserializers()
        {
            // Deserializers are resolved per type; the attributes below say which format versions
            // each one handles.
            return DeserializerContainer<Animal>.Value;
        }

        [BinaryDeserializerSinceVersion(0)]
        static void DeserializeAnimalLegacy(Entity a, BinaryDeserializer bu, ObjectReadContext context)
        {
            // Older formats follow the entity fields with the spawn position and AI state.
            DeserializeEntityLegacy(a, bu, context);

            var n = (Animal)a;
            n._spawnPosition = bu.ReadVector3();
            n._aiState = (YFSM.States)bu.ReadInt();

            // Vigilance time exists from format 6 and aggressivity from format 23, stored as an
            // int.
            if (context.FormatVersion >= 6)
            {
                n._timeOfSafeVigilanceH = bu.ReadFloat();
            }
            if (context.FormatVersion >= 23)
            {
                n._aggressivity = bu.ReadInt();
            }
        }

        // An animal writes what a unit writes (in a save and to a joining client), so it reads it back the same way;
        // it keeps to where it lies.
        [BinaryDeserializerSinceVersion(26)]
        static void DeserializeAnimal(Entity a, BinaryDeserializer bu, ObjectReadContext context)
        {
            // The spawn point is not stored in this format; it is taken from the position just
            // read.
            DeserializeUnit(a, bu, context);
            ((Animal)a)._spawnPosition = a.Position;
        }
        #endregion

        protected override void HandleDamageTaken(DamageInstance damage)
        {
            // Resistances reduce the damage in place before it is applied.
            Prototype.Resistances.Mitigate(damage.Type, ref damage.Damage);
            ApplyDamageInstance(damage);

            // An animal with no Bolt script gets its game object assigned before the damage event
            // is fired.
            if (BoltScript == null)
                UAssignGO();

            EvtUnitDamageTaken.Fire(BoltScript, damage);

            // Each hit raises aggressivity by the prototype's modifier, clamped to 100.
            ModifyAggressivity(Prototype.Behaviour.Aggressivity.AttackedAggressivityModifier);

            // The death check runs after aggressivity changes; OnHPUpdate fires last, after the
            // death check and Touch.
            UCheckDeath(HP, damage);
            Touch();

            OnHPUpdate();
        }

        /// <summary>
        /// Open-fire positions within fear distance, refreshed at most once per real second by
        /// FindNearFires.
        /// </summary>
        List<Vector3> _nearFires = new List<Vector3>();
        public List<Vector3> NearFires
        {
            get { return _nearFires; }
        }

        void FindNearFiresInDesiredDirection()
        {
            _findFiresInDirectionTime += YTime.RealDt;
            _findFiresInDirectionTime -= 1.0f;
            foreach (Vector3 voxel in _nearFires)
            {
                Vector3 attractionDir = Position - voxel;
                float angle = Vector3.Angle(attractionDir, new Vector3(_currentMoveDirection.x, 0.0f, _currentMoveDirection.z));
                if (angle > 145.0f)
                {
                    _stuck = true;
                    return;
                }
            }
        }

        void FindNearFires()
        {
            // Accumulates real time and rescans once it passes a second, carrying the remainder
            // over.
            _findFiresTime += YTime.RealDt;
            if (_findFiresTime >= 1.0f)
            {
                _findFiresTime -= 1.0f;
                _nearFires.Clear();
                World._heatSimulation.GetOpenFiresPositions(_nearFires);
                // Comparing squared distances avoids square roots; for example a fear distance of
                // 8 keeps fires within 64 squared units.
                float fireDistFearSqr = Prototype.Behaviour.Fire.FireDistanceFear * Prototype.Behaviour.Fire.FireDistanceFear;

                for (int i = 0; i < _nearFires.Count; i++)
                {
                    if ((_nearFires[i] - Position).sqrMagnitude > fireDistFearSqr)
                    {
                        // Swap-removal moves the last fire into slot i, and the i-- makes the loop
                        // check that moved fire too.
                        _nearFires.RemoveAtViaEndSwap(i--);
                    }
                }
            }
        }

        public override bool IsStandingNearOpenFire()
        {
            // True while any open fire lies within fear distance, as of the last scan.
            return _nearFires.Count > 0;
        }

        public Vector3 GetNearOpenFirePosition()
        {
            // Returns the first listed fire, or Vector3.zero when there is none.
            return _nearFires.Count > 0 ? _nearFires[0] : Vector3.zero;
        }
    }
}
