/*
 * Tracks which players are inside an interior zone. OBB tests whether two rotated boxes overlap
 * using the separating axis test. At Start, PlayInterior records every terrain block covered by
 * the zone's rough bounds. Each Update then tests only players standing in those blocks or already
 * marked as inside, and sets or clears their InteriorID. Init marks the players in the world data
 * that are already in the zone.
 */
using System.Collections.Generic;
using ylands.scripts;

namespace ylands.scripts;

using System;
using System.Linq;
using persistence;
using TerrainEngine;


using UnityEngine;

public struct OBB
{
    readonly public Vector3 pos;
    readonly public Vector3[] axis;
    readonly public Vector3 forward, right, up;
    readonly public Vector3 size;
    readonly public float len; // diagonal len

    /// <summary>
    /// The center comes from the bounds unrotated; the size is the bounds size, read as edge
    /// lengths along the rotated axes.
    /// </summary>
    public OBB(Bounds bounds, Vector3 euler)
    {
        var rot = Quaternion.Euler(euler);

        pos = bounds.center;
        forward = rot * Vector3.forward;
        right = rot * Vector3.right;
        up = rot * Vector3.up;
        axis = new Vector3[3];
        axis[0] = right;
        axis[1] = up;
        axis[2] = forward;
        size = bounds.size;
        len = bounds.size.magnitude;
    }

    /// <summary>
    /// Checks 15 axes: the three face normals of each box and the nine cross products of their
    /// edges. The boxes overlap only if no axis separates them.
    /// </summary>
    public static bool TestIntersection(OBB obb1, OBB obb2)
    {
        var test = new[]
        {
            obb1.forward,
            obb1.right,
            obb1.up,
            obb2.forward,
            obb2.right,
            obb2.up,
            Vector3.Cross(obb1.forward, obb2.forward).normalized,
            Vector3.Cross(obb1.forward, obb2.right).normalized,
            Vector3.Cross(obb1.forward, obb2.up).normalized,
            Vector3.Cross(obb1.right, obb2.forward).normalized,
            Vector3.Cross(obb1.right, obb2.right).normalized,
            Vector3.Cross(obb1.right, obb2.up).normalized,
            Vector3.Cross(obb1.up, obb2.forward).normalized,
            Vector3.Cross(obb1.up, obb2.right).normalized,
            Vector3.Cross(obb1.up, obb2.up).normalized,
        };
        var pos = obb1.pos - obb2.pos;

        float len;

        for (uint i = 0; i < 15; i++)
        {
            // Parallel edges give a zero cross product, which separates nothing, so that axis is
            // skipped.
            if (test[i] == Vector3.zero) continue;
            // Distance between the centers along the axis: two unrotated boxes of size 2 with
            // centers 3 apart on x give 3 > 1 + 1, so they do not overlap.
            len = Mathf.Abs(Vector3.Dot(pos, test[i]));
            // Each box's half size projected on the axis, summed over its three edges.
            if (len > HalfProjection(obb1, test[i]) + HalfProjection(obb2, test[i])) return false;
        }

        return true;
    }

    /// <summary>
    /// Half the box's extent along the axis: an unrotated box of size (2, 4, 6) on the right axis
    /// gives 0.5 × 2 = 1.
    /// </summary>
    static float HalfProjection(OBB obb, Vector3 axis)
    {
        return 0.5f * (Mathf.Abs(Vector3.Dot(obb.right, axis)) * obb.size.x + Mathf.Abs(Vector3.Dot(obb.up, axis)) * obb.size.y + Mathf.Abs(Vector3.Dot(obb.forward, axis)) * obb.size.z);
    }
}

public class PlayInterior : PlayTriggerZoneBase
{
    HashSet<VectorI3> _affectedBlocks;

    internal override void Start(GameObject scriptParent, PlayScenarioScripts playScripts)
    {
        base.Start(scriptParent, playScripts);

        TerrainInformation ti = playScripts.World.TerrainInfo;

        // Block indices of the two corners; if min exceeds max on an axis, the loops add nothing.
        var min = ti.GetBlockFromWorldPosition(_roughBounds.min);
        var max = ti.GetBlockFromWorldPosition(_roughBounds.max);

        // Every block overlapped by the rough bounds is stored, so players at any height of the
        // zone are tested.
        _affectedBlocks = new HashSet<VectorI3>();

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
                    _affectedBlocks.Add(point);
                }
            }
        }
        
    }

    internal override void Init(WorldData worldData)
    {
        base.Init(worldData);
        
        // Reads worldData's player table here, while Update walks g.Players.
        foreach (var pair in worldData._players)
        {
            if (IsInZone(pair.Value))
            {
                Trigger(true, pair.Value);
            }
        }
    }

    internal override void Update()
    {
        // go trough players and check if they are in our affected zone
        for (int i = 0; i < g.Players.Count; i++)
        {
            var p = g.Players[i];
            // Players whose block is on the list are tested, and so are those marked as inside
            // this zone, so one who leaves the listed blocks is marked as out.
            if (_affectedBlocks.Contains(p.ResidentBlockIndex) || p.InteriorID == Eglo.Uid)
            {
                // Both branches go through Trigger, which changes InteriorID only when it differs.
                bool nowIn = IsInZone(p);
                if (nowIn) Trigger(true, p);
                else Trigger(false, p);
            }
        }
    }

    /// <summary>
    /// Leaving clears InteriorID only if it names this zone, so a player marked by another interior
    /// keeps that mark.
    /// </summary>
    void Trigger(bool enter, Player player)
    {
        if (enter && player.InteriorID != Eglo.Uid)
        {
            player.InteriorID = Eglo.Uid;
        }
        else if (!enter && player.InteriorID == Eglo.Uid)
        {
            player.InteriorID = Suid.Empty;
        }
    }


    /// <summary>
    /// Returns true, unlike the base, marking this zone as needing Update.
    /// </summary>
    internal override bool HasUpdate()
    {
        return true;
    }

    public override void ResetToDefaultValues()
    {
    }

    /// <summary>
    /// Writes nothing, because the inside state lives on each player's InteriorID; the base
    /// therefore stores a zero length.
    /// </summary>
    protected override void DoSerialize(BinarySerializer bs)
    {
    }

    protected override bool DoDeserialize(BinaryDeserializer bd, int version, ObjectReadContext context)
    {
        return true;
    }
}
