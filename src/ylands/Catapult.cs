/*
 * Implements a catapult machine module: it finds loadable entities around its placing zone, seats
 * them in its bucket and, on the master, launches them as projectiles before disintegrating them.
 * Holding the primary button sends a draw command with the zone's entities, and letting go sends a
 * release. RangedPrepareStart marks a draw in progress and blocks leaving the controls. On attach
 * it looks up child transforms by fixed paths and adds a CatapultHandler that animates the arm, so
 * the transform fields stay null until OnGoAttached runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UdpKit;
using ylands.persistence;
using System.Linq;

namespace ylands
{
    public class Catapult : Machine
    {
        private const int BinaryFormatVersion = 0;
        /// <summary>
        /// CatapultHandler scales the strength bar with this: the bar fills over MAX_STRENGTH - 1.5
        /// seconds, which is 3.5 s at the default of 5.
        /// </summary>
        public static float MAX_STRENGTH = 5f;

        private Transform _placingZone;
        private Transform _rotationCameraPosition;
        private Transform _fpsRotationCameraPosition;
        private Transform _tower;
        private Transform _towerPivot;
        private Transform _bucket;
        /// <summary>
        /// Starts at -1. CmdCatapultShot passes this value as the launch strength.
        /// </summary>
        private float _calcStregth = -1;
        /// <summary>
        /// Real time at which the current draw began, or -1 when none is in progress.
        /// PreparingRanged tests whether it is above zero.
        /// </summary>
        private float _tRangedPrepareStart = -1;


        public Catapult()
        {
        }

        public float CalculatedStrength
        {
            get { return _calcStregth; }
            set { _calcStregth = value; }
        }

        public override bool ShowProgressBar
        {
            get { return true; }
        }

        public override void ClearOnDestroy()
        {
            // Entities still in the bucket are disintegrated, with the catapult as the cause,
            // before the base cleanup runs.
            List<Entity> ents = GetEntitiesInBucket();
            foreach (var ent in ents)
            {
                ent.UDisintegrate(Entity);
            }

            base.ClearOnDestroy();
        }

        public bool IsInWater()
        {
            Voxel ret;
            // Only the voxel at the tower pivot decides whether the machine counts as in water.
            CUnitTool.GetVoxel(World.Engine, out ret, _towerPivot.position);
            return CUnitTool.IsWater(ret);
        }

        public bool IsAnythingInBucket()
        {
            if (_placingZone == null)
            {
                return false;
            }

            // This probes a 1.3-unit sphere centred on the placing zone, not the bucket.
            // GetEntitiesFromPlacingZone uses a 0.88-unit sphere raised half a unit, so the two
            // can disagree near the edge.
            Collider[] colls = Physics.OverlapSphere(_placingZone.position, 1.3f, g.Constant.MaskAllStaticInteractive | g.Constant.MaskUnits);

            foreach (var coll in colls)
            {
                var scrp = coll.GetComponent<CEntityScript>();

                var trnsf = scrp;

                if (scrp != null && trnsf.Entity != Entity)
                {
                    Player ply = trnsf.Entity as Player;
                    if (ply != null)
                        continue;

                    Animal anim = trnsf.Entity as Animal;
                    if (anim != null)
                    {
                        if (anim.IsMounted())
                            continue;

                        // Any unmounted animal in range has its AI switched off, even though this
                        // call only checks for ammunition.
                        anim.DisableAI = true;
                    }

                    if (trnsf.Entity.GetModule<LooseStateModule>() != null)
                        return true;
                    // The same ammunition rule appears in GetEntitiesFromPlacingZone,
                    // GetEntitiesInBucket and PutToBucket. Loose-state entities qualify; otherwise
                    // anything not tagged as building material qualifies, as does building
                    // material that CmdLootEntity reports as lootable.
                    if (!trnsf.Entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) || trnsf.Entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) && CmdLootEntity.IsLootable(trnsf.Entity))
                        return true;
                }
            }
            return false;
        }

        public override void OnGoAttached()
        {
            base.OnGoAttached();
            _bucket = Entity.GO.transform.Find("Root/Joint_Tower/Joint_Spoon/Bucket");
            // The handler gets a back-reference to this module so its Update can drive the arm and
            // read RangedPrepareStart.
            CatapultHandler cat = Entity.GO.AddMissingComponent<CatapultHandler>();
            if (cat != null)
            {
                cat.Catapult = this;
            }

            _placingZone = Entity.GO.transform.Find("PlacingZone");
            _rotationCameraPosition = Entity.GO.transform.Find("Root/PivotTower/RotationCameraPosition");
            _fpsRotationCameraPosition = Entity.GO.transform.Find("Root/PivotTower/FPSRotationCameraPosition");
            _tower = Entity.GO.transform.Find("Root/Joint_Tower");
            _towerPivot = Entity.GO.transform.Find("Root/PivotTower");
        }

        public override Transform GetCameraPositionTransform(bool forceThirdPerson = false)
        {
            // forceThirdPerson always yields the third-person camera point; otherwise FpsMode
            // picks between the two.
            if (forceThirdPerson)
            {
                return _rotationCameraPosition;
            }

            return FpsMode ? _fpsRotationCameraPosition : _rotationCameraPosition;
        }

        public List<Entity> GetEntitiesFromPlacingZone()
        {
            List<Entity> positions = new List<Entity>();

            // Players and mounted animals are skipped, and any other animal found here loses its
            // AI.
            Collider[] colls = Physics.OverlapSphere(_placingZone.position + Vector3.up * 0.5f, 0.88f, g.Constant.MaskAllStaticInteractive | g.Constant.MaskUnits);

            foreach (var coll in colls)
            {
                var scrp = coll.GetComponent<CEntityScript>();

                var trnsf = scrp;

                if (scrp != null && trnsf.Entity != Entity)
                {
                    Player ply = trnsf.Entity as Player;
                    if (ply != null)
                        continue;

                    Animal anim = trnsf.Entity as Animal;
                    if (anim != null)
                    {
                        if (anim.IsMounted())
                            continue;

                        anim.DisableAI = true;
                    }

                    if (trnsf.Entity.GetModule<LooseStateModule>() != null)
                        positions.Add(trnsf.Entity);
                    else if (!trnsf.Entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) || trnsf.Entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) && CmdLootEntity.IsLootable(trnsf.Entity))
                        positions.Add(trnsf.Entity);
                }
            }

            return positions;
        }

        public void PutToBucket(Entity entity)
        {
            // A scatter of up to ±0.3 on the world y and z axes keeps several loaded entities from
            // landing on one point.
            Vector3 randOffset = new Vector3(0, UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
            Animal anim = entity as Animal;

            if (anim != null)
            {
                if (anim.IsMounted())
                    return;

                anim.DisableAI = true;
            }

            // Occupied beds, occupied seats and mounted animals are left where they are.
            var bedModule = entity.GetModule<BedModule>();
            if (bedModule != null && bedModule.ResidentPlayer != null)
                return;

            var sittableModule = entity.GetModule<SittableModule>();
            if (sittableModule != null && sittableModule.IsAnyoneSitting())
                return;

            Player ply = entity as Player;
            if (ply == null && (entity.GetModule<LooseStateModule>() != null || !entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) || entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) && CmdLootEntity.IsLootable(entity)))
            {
                // The entity is parented to the bucket so it moves with the arm. Its up axis is
                // aligned with the bucket's forward, and Fire later uses that up axis as the
                // launch direction.
                entity.GO.transform.position = _bucket.position + randOffset;
                entity.GO.transform.parent = _bucket;
                entity.GO.transform.up = _bucket.forward;
            }
        }

        public List<Entity> GetEntitiesInBucket()
        {
            List<Entity> positions = new List<Entity>();

            // Sphere of radius 1 raised 0.5 above the bucket. Unlike the placing-zone queries,
            // this one leaves the AI of animals untouched.
            Collider[] colls = Physics.OverlapSphere(_bucket.position + Vector3.up * 0.5f, 1f, g.Constant.MaskAllStaticInteractive | g.Constant.MaskUnits);

            foreach (var coll in colls)
            {
                var scrp = coll.GetComponent<CEntityScript>();

                var trnsf = scrp;

                if (scrp != null && trnsf.Entity != Entity)
                {
                    Animal anim = trnsf.Entity as Animal;
                    if (anim != null && anim.IsMounted())
                        continue;

                    Player ply = trnsf.Entity as Player;
                    if (ply == null)
                        if (trnsf.Entity.GetModule<LooseStateModule>() != null)
                            positions.Add(trnsf.Entity);
                        else if (!trnsf.Entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) || trnsf.Entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) && CmdLootEntity.IsLootable(trnsf.Entity))
                            positions.Add(trnsf.Entity);
                }
            }

            return positions;
        }

        public void Fire(List<int> ids, List<EntityVariantDescriptor> varDescriptors, List<Ray> rays, List<int> protIds, float strength)
        {
            // Only the master launches; on other peers the output lists stay as they came in.
            if (g.IsMaster)
            {
                List<Entity> entitiesInBucket = GetEntitiesInBucket();
                for (int i = 0; i < entitiesInBucket.Count; i++)
                {
                    // Each ray starts at the entity and points along its up axis, which
                    // PutToBucket aligned with the bucket's forward.
                    rays.Add(new Ray(entitiesInBucket[i].Transform.position, entitiesInBucket[i].Transform.up));
                }

                // Launch receives the whole rays list, including anything the caller had already
                // put in it, and runs before the entities are disintegrated below.
                ProjectileHandler.Launch(rays, Entity, entitiesInBucket, strength);

                foreach (var ent in entitiesInBucket)
                {
                    // ids, varDescriptors and protIds are appended in the order of
                    // entitiesInBucket, so index i in each list describes the same entity.
                    ids.Add(EntityUtility.GetPrototypePrefabIndex(ent));
                    varDescriptors.Add(EntityUtility.GetVariantDescriptor(ent));
                    protIds.Add((int)ent.Prototype.ID);
                    ent.UDisintegrate(Entity);
                }
            }
        }

        public override YAction SelectAction(Player player)
        {
            return SingletonEntityActionBase<ControlMachineAction>.Instance;
        }

        //serialization

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
        }

        //Machines


        public bool PreparingRanged()
        {
            // -1 is the idle value, so any positive start time means a draw is under way.
            return _tRangedPrepareStart > 0;
        }

        public float RangedPrepareStart
        {
            set { _tRangedPrepareStart = value; }
            get { return _tRangedPrepareStart; }
        }

        public override void PrimaryButtonStart()
        {
            // The warning only informs the local controller; the draw command is sent even when
            // the zone is empty.
            if (!IsAnythingInBucket() && ControllingPlayer.IsLocal)
                gui.g.ShowWarning(g.LangManager.GetTextValue("machines.catapult.noAmmo"));

            CmdCatapultDraw.Fire(this, GetEntitiesFromPlacingZone());
        }

        public override void PrimaryButtonEnd()
        {
            // The master acts on the release only if the sender is still the controlling player.
            CmdCatapultRelease.Fire(this);
        }

        public override bool PrimaryActionHold()
        {
            return true;
        }

        public override bool HasPrimaryAction()
        {
            return true;
        }

        public override string GetPrimaryActionHint()
        {
            return "machines.catapult.fire";
        }

        public override string GetSecondaryActionHint()
        {
            return "machines.catapult.exit";
        }

        public override void OnStartOperatingCheck()
        {
            if (!IsAnythingInBucket() && ControllingPlayer != null && ControllingPlayer.IsLocal)
                gui.g.ShowWarning(g.LangManager.GetTextValue("machines.catapult.noAmmo"));
        }

        /// <summary>
        /// Both pivot axes resolve to the same tower pivot, falling back to the catapult's root
        /// when that child is missing.
        /// </summary>
        public override Transform GetControlledPivotXTransform()
        {
            if (_towerPivot != null)
            {
                return _towerPivot;
            }

            return Entity.GO.transform;
        }

        public override Transform GetControlledPivotYTransform()
        {
            if (_towerPivot != null)
            {
                return _towerPivot;
            }

            return Entity.GO.transform;
        }

        public override bool CanReleaseControls()
        {
            // Controls stay locked while a draw is pending, so the player cannot leave between the
            // draw and the shot.
            return !PreparingRanged();
        }

        public override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
        {
            // Tests the bit of value 2 within this module's slice of the flags, reached by
            // shifting down by _propertyBufferOffset. When that bit is set, the tower yaw is
            // reapplied.
            if ((changedPropertyFlags >> _propertyBufferOffset & 2) != 0)
            {
                UpdateTowerRotation();
            }
        }

        public override void HandleInput(MovementInstructions instructions, float dt, bool firstTime)
        {
            if (g.IsMaster)
            {

                // The master stores camera pitch and yaw as the machine rotation and immediately
                // turns the tower to the new yaw.
                SetRotation(instructions.CameraPitch_eulerX, instructions.CameraYaw_eulerY);
                UpdateTowerRotation();
            }
        }

        public override bool CanControlMachineNow(Player player)
        {
            if (IsInWater())
                return false;

            // Rejects a tilt of more than 5 degrees on x or z. DeltaAngle folds wrapped angles, so
            // an eulerAngles.x of 357 counts as 3 degrees and passes, while 354 counts as 6 and
            // fails.
            if (Mathf.Abs(Mathf.DeltaAngle(0f, Entity.GO.transform.eulerAngles.x)) > 5 || Mathf.Abs(Mathf.DeltaAngle(0f, Entity.GO.transform.eulerAngles.z)) > 5)
                return false;

            return true;
        }

        public override string GetCantControlWarning()
        {
            return "machines.catapult.notstable";
        }

        public override bool ShowReticle
        {
            get { return false; }
        }

        public void UpdateTowerRotation()
        {
            // Only yaw changes; the tower's current x and z angles are kept.
            _tower.rotation = Quaternion.Euler(_tower.eulerAngles.x, YAngle, _tower.eulerAngles.z);
        }

        public override List<Entity> DontHideEntitiesList()
        {
            // The placing-zone entities form the list that is exempt from hiding.
            return GetEntitiesFromPlacingZone();
        }
    }
}
