/*
 * Spawns an entity or a spawn-chain link from an action payload, either at a precise target pose
 * or on the ground ahead of the walking player with a random yaw. ChangeWorldState picks the pose.
 * For an unspecified target it sizes the object from the link's first world prefab, or from a unit
 * box for plain entities, so GetForwardPosition places it ahead of the player. DoSpawnImmediate
 * builds a SpawnJob through BuildSpawnJob, hands it to the static-entity spawner and returns the
 * new entity.
 */
using System;
using UnityEngine;
using ylands;

[ActionPayloadType(typeof(YSpawnActionPayload))]
public class YSpawnAction : YAction
{
	/// <summary>
	/// Finds a ground point just ahead of the player by casting a ray straight down from 2 units
	/// above a point farther ahead; returns false if nothing on terrain or buildings lies within 10
	/// units below.
	/// </summary>
	public static bool GetForwardPosition(Transform transform, Bounds objectBounds, out Vector3 pos)
	{
		// The distance is 0.6 times the horizontal diagonal of the bounds, with a minimum of 1. A
		// 3 by 4 footprint has a diagonal of 5, so the probe point is 3 units ahead; a unit box
		// gives about 0.85, which is raised to 1.
		float distance = Mathf.Max(1f, Mathf.Sqrt(objectBounds.size.x * objectBounds.size.x + objectBounds.size.z * objectBounds.size.z) * 0.6f);
		pos = Vector3.zero;
		RaycastHit raycastHit;
		// The ray starts 2 units up and is 10 long, so it finds ground from 2 above to 8 below the
		// player's height at that point.
		if (Physics.Raycast(transform.position + transform.forward * distance + Vector3.up * 2f, -Vector3.up, out raycastHit, 10f, g.Constant.LayerTerrainMask | g.Constant.LayerBuildingsMask))
		{
			pos = raycastHit.point;
			return true;
		}
		return false;
	}

	public static Quaternion RandomYOrientation()
	{
		// Only the yaw is random, from 0 to 360 degrees, so spawned objects stay upright.
		return Quaternion.Euler(new Vector3(0f, UnityEngine.Random.Range(0f, 360f), 0f));
	}

	public override bool ShouldOfferAsAction(Player player, ActionTarget target)
	{
		// Adds the walk-motion requirement to the base checks, the same condition CanPerform
		// tests.
		return base.ShouldOfferAsAction(player, target) && player.Motion.Type == MotionType.WALK;
	}

	public override void ChangeWorldState(ActionExecution ae)
	{
		YSpawnActionPayload ySpawnActionPayload = (YSpawnActionPayload)ae.Action.Payload;
		Vector3 position;
		Quaternion rotation;
		if (ae.Target.IsUnspecified)
		{
			Bounds objectBounds = default(Bounds);
			// PrimaryID selects the chain and IntSecondaryID the link; that link's first world
			// prefab supplies the visual bounds.
			if (ySpawnActionPayload.SpawnsSC)
			{
				SpawnChain sc = g.DB.GetSC(new AssetID(ySpawnActionPayload.PrimaryID));
				SpawnChainLink spawnChainLink = sc.Links[ySpawnActionPayload.IntSecondaryID];
				objectBounds = GameObjectUtil.GetVisualBounds(spawnChainLink.Prototype.WorldPrefabs[0].Prefab);
			}
			else
			{
				objectBounds = new Bounds(Vector3.zero, Vector3.one);
			}
			// If no ground is found ahead, nothing is spawned.
			if (!YSpawnAction.GetForwardPosition(ae.Player.Transform, objectBounds, out position))
			{
				return;
			}
			rotation = YSpawnAction.RandomYOrientation();
		}
		else
		{
			// A target that is neither unspecified nor precise spawns nothing.
			if (!ae.Target.IsPrecise)
			{
				return;
			}
			position = ae.Target.PrecisePosition;
			rotation = ae.Target.PreciseOrientation;
		}
		YSpawnAction.DoSpawnImmediate(ySpawnActionPayload.SpawnsSC, position, rotation, ySpawnActionPayload.PrimaryID, ySpawnActionPayload.IntSecondaryID, true);
	}

	public override int CanPerform(Player player, ActionTarget target)
	{
		if (player.Motion.Type != MotionType.WALK)
		{
			// Returns 1 when the player is not walking and 0 when walking.
			return 1;
		}
		return 0;
	}

	public override ActionTargetFlags AllowedTargets
	{
		get
		{
			return ActionTargetFlags.UNSPECIFIED | ActionTargetFlags.PRECISE | ActionTargetFlags.ENTITY;
		}
	}

	public static SpawnJob BuildSpawnJob(bool sc, Vector3 position, Quaternion rotation, int major, int minor, bool bFadeIn)
	{
		Entity entity;
		// With sc set, major is the spawn-chain asset id and minor the link index. Otherwise major
		// is the entity prototype id and minor a prefab reference in the prefab database.
		if (sc)
		{
			SpawnChainBehaviorModule newModule = new SpawnChainBehaviorModule();
			SpawnChain chain = g.DB.GetSC(new AssetID(major));
			newModule.Link = chain.Links[minor];
			// A random visual variant is drawn using the chain's MaxVisualIndex.
			newModule.VisualIndex = EntityUtility.GetRandomVisualIndex(chain.MaxVisualIndex);
			entity = EntityUtility.CreateScLink(newModule, position, rotation);
		}
		else
		{
			EntityPrototype prototype = g.DB.GetEntity(new AssetID(major));
			entity = Entity.Create(prototype, position, rotation, new PrefabReference(g.DB.PrefabDb, minor), default(PrefabAdornments), null, null, 1f, default(Yuid));
		}
		return new SpawnJob(entity)
		{
			FadeIn = bFadeIn
		};
	}

	public static Entity DoSpawnImmediate(bool sc, Vector3 position, Quaternion rotation, int major, int minor, bool bFadeIn)
	{
		SpawnJob spawnJob = YSpawnAction.BuildSpawnJob(sc, position, rotation, major, minor, bFadeIn);
		g.SpawnStaticEntity(spawnJob, true, null);
		// The returned entity is the one BuildSpawnJob put into the job.
		return spawnJob.Entity;
	}
}
