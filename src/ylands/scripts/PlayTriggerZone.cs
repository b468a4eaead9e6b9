/*
 * Play-time trigger zone that runs enter and exit actions when matching entities move in or out.
 * Start first records the entities already inside without firing. It then either builds a physics
 * object driven by CPlayTriggerZone for projectile triggers, or subscribes to movement in every
 * block the rough bounds cover. Movement callbacks update entitiesInZone and go through
 * TryTrigger, which applies CanTrigger and counts each fire, enter or exit, against repeatCount.
 */
using ylands.scripts;

namespace ylands.scripts;

using System;
using System.Collections.Generic;
using System.Linq;
using persistence;
using TerrainEngine;

using UnityEngine;

public partial class PlayTriggerZone : PlayTriggerZoneBase
{
    private CPlayTriggerZone playTriggerZoneMono;
    public int triggerCount = 0;
    /// <summary>
    /// Uids of the matching entities currently inside; filled at Start, kept up to date by
    /// OnEntityPositionChanged, and not saved.
    /// </summary>
    public HashSet<Yuid> entitiesInZone = new HashSet<Yuid>();

    public EditTriggerZone EditTriggerZone => EditTriggerZoneBase as EditTriggerZone;


    /// <summary>
    /// Only the count is reset; entitiesInZone is left as it is.
    /// </summary>
    public override void ResetToDefaultValues()
    {
        triggerCount = 0;
    }

    /// <summary>
    /// Only the count is kept: the entities inside are found again when the zone starts.
    /// </summary>
    protected override void DoSerialize(BinarySerializer bs)
    {
        bs.Write(triggerCount);
    }

    protected override bool DoDeserialize(BinaryDeserializer bd, int version, ObjectReadContext context)
    {
        triggerCount = bd.ReadInt();
        return true;
    }

    internal override void Start(GameObject scriptParent, PlayScenarioScripts playScripts)
    {
        base.Start(scriptParent, playScripts);

        //Check entities inside trigger at start
        InitialInZoneCheck(playScripts.World);

        // Projectile triggers are detected by physics instead of block movement listeners.
        if (EditTriggerZone.triggerObject is EditProjectileTriggerObject)
        {
            var go = new GameObject(_eglo.ToString());
            go.layer = g.Constant.LayerGameLogic;

            // A kinematic body with gravity off is not moved by physics; continuous dynamic
            // detection is Unity's mode for catching fast movers.
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            playTriggerZoneMono = go.AddComponent<CPlayTriggerZone>();

            playTriggerZoneMono.transform.parent = scriptParent.transform;
            playTriggerZoneMono.transform.position = EditTriggerZone.Position;
            playTriggerZoneMono.transform.eulerAngles = EditTriggerZone.EulerAngles;

            // Init runs after the object has been parented and placed.
            playTriggerZoneMono.Init(this);
        }
        else
        {
            TerrainInformation ti = playScripts.World.TerrainInfo;

            var min = ti.GetBlockFromWorldPosition(_roughBounds.min);
            var max = ti.GetBlockFromWorldPosition(_roughBounds.max);

            VectorI3 point = min;
            for (int x = min.x; x <= max.x; x++)
            {
                point.x = x;
                for (int y = min.y; y <= max.y; y++)
                {
                    point.y = y;
                    for (int z = min.z; z <= max.z; z++)
                    {
                        point.z = z;
                        // Each covered block gets a listener; if min exceeds max on an axis, none
                        // are attached.
                        playScripts.AttachListenerToEntityMovement(point, OnEntityPositionChanged);
                    }
                }
            }
        }

    }

    internal override void Init(WorldData worldData)
    {
        base.Init(worldData);
    }

    /// <summary>
    /// Seeds entitiesInZone without running any actions, so entities present at start do not fire
    /// an enter when they next move inside.
    /// </summary>
    protected void InitialInZoneCheck(WorldData worldData)
    {
        var min = worldData.TerrainInfo.GetBlockFromWorldPosition(_roughBounds.min);
        var max = worldData.TerrainInfo.GetBlockFromWorldPosition(_roughBounds.max);

        VectorI3 point = min;
        for (int x = min.x; x <= max.x; x++)
        {
            point.x = x;
            for (int y = min.y; y <= max.y; y++)
            {
                point.y = y;
                for (int z = min.z; z <= max.z; z++)
                {
                    point.z = z;
                    WorldBlockData wbd = worldData.GetBlockData(point, false);
                    if (wbd == null)
                        continue; //Should be empty

                    foreach (var entity in wbd._entities.Values)
                    {
                        if (!EditTriggerZone.triggerObject.TestEntity(entity))
                            continue;

                        // Entities held in storage count as outside.
                        bool nowIn = entity.Storage == null && IsInZone(entity);
                        if (nowIn)
                        {
                            entitiesInZone.Add(entity.Uid);
                        }
                    }
                }
            }
        }
    }

    protected void OnEntityPositionChanged(Entity entity)
    {
        if (!(_eglo as EditTriggerZone).triggerObject.TestEntity(entity))
            return;

        // FireEachTimeTriggerObjectEnter fires on every entry and exit. Any other behaviour fires
        // enter only for the first entity in and exit only for the last one out: with A and B, A
        // entering fires, B entering does not, A leaving does not, and B leaving fires.
        bool onEnter = EditTriggerZone.behaviourKind == TriggerZoneBehaviour.FireEachTimeTriggerObjectEnter;

        bool nowIn = entity.Storage == null && IsInZone(entity);
        if (nowIn)
        {
            if (!entitiesInZone.Contains(entity.Uid))
            {
                //Entity not in list
                if (onEnter || entitiesInZone.Count == 0)
                {
                    TryTrigger(true, entity);
                }
                // Added to the set even if TryTrigger declines because of the repeat limit or
                // another entity inside, so it is not retried each move and its exit is counted.
                entitiesInZone.Add(entity.Uid);
            }
        }
        else
        {
            if (entitiesInZone.Contains(entity.Uid))
            {
                //Entity left the zone
                if ((onEnter || entitiesInZone.Count == 1))
                {
                    TryTrigger(false, entity);
                }
                entitiesInZone.Remove(entity.Uid);
            }
        }
    }

    /// <summary>
    /// Enters and exits are counted alike, so repeatCount 2 allows, for example, one enter and one
    /// exit.
    /// </summary>
    void TryTrigger(bool onEnter, Entity entity)
    {
        if (!CanTrigger())
        {
            return;
        }
        triggerCount++;
        if (onEnter)
        {
            OnEnter(entity);
        }
        else
        {
            OnExit(entity);
        }
    }

    public void OnEnter(Entity entity)
    {
        g.GameState.World._scenarioData.ExecuteActions((_eglo as EditTriggerZone).onEnter, entity);
    }

    public void OnExit(Entity entity)
    {
        g.GameState.World._scenarioData.ExecuteActions((_eglo as EditTriggerZone).onExit, entity);
    }

    internal override bool CanTrigger()
    {
        if (!base.CanTrigger())
        {
            return false;
        }
        
        // A repeatCount of 0 or less means no limit.
        if(EditTriggerZone.repeatCount > 0 && triggerCount >= EditTriggerZone.repeatCount)
            return false;

        return true;
    }
}
