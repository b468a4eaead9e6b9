/*
 * Replaces the target entity with a spawn from the payload at the entity's position and
 * orientation.
 */
using System;
using ylands;
using ylands.gui;
using UnityEngine;

namespace ylands {
	[ActionPayloadType (typeof (YSpawnActionPayload))]
	class ReplaceWithSpawnAction : YAction {
		public ReplaceWithSpawnAction () {}

		public override void ChangeWorldState (ActionExecution ae) {
			YSpawnActionPayload p = (YSpawnActionPayload)ae.Action.Payload;
			
			// The pose is read before DestroyEntity, so the spawn takes the removed entity's
			// transform.
			Vector3 pos = ae.Target.Entity.Position;
			Quaternion orientation = ae.Target.Entity.Orientation;
			g.DestroyEntity (ae.Target.Entity, true);
			
			YSpawnAction.DoSpawnImmediate (p.SpawnsSC, pos, orientation, p.PrimaryID, p.IntSecondaryID, true);
		}

		public override ActionTargetFlags AllowedTargets {
			get {
				return ActionTargetFlags.ENTITY;
			}
		}
	}
}
