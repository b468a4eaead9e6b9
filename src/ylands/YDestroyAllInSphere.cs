/*
 * Disintegrates the first non-player entity with a prototype that a ray hits. The ray runs from in
 * front of the player toward the camera's aim point, within the payload's range, which is ten
 * times larger while the cursor is forced. GetAimingRay starts the ray one unit forward and one
 * unit up from the player.
 */
using UnityEngine;

namespace ylands {
	[ActionPayloadType(typeof(YDestroyAllInSpherePayload))]
	public class YDestroyAllInSphere : YAction {
		
		public YDestroyAllInSphere() {

		}
		
		public override ActionTargetFlags AllowedTargets {
			get {
				return ActionTargetFlags.UNSPECIFIED;
			}
		}

		public static Ray GetAimingRay(Player player, float range) {
			var target = g.CameraMgr.activeCamera.GetShootingRayHitPosition(range);
			var origin = player.Transform.position + player.Transform.forward + Vector3.up;
			var ray_direction = target - origin;
			return new Ray(origin, ray_direction);
		}

		public override void ChangeWorldState(ActionExecution ae) {
			YDestroyAllInSpherePayload payload = (YDestroyAllInSpherePayload) ae.Action.Payload;
			float sphereCastRange = payload.SphereCastRange;
			
			if (CGameModeManager.Instance.IsCursorForced ()) 
			{
				sphereCastRange *= 10;
			}
			
			RaycastHit hit;
			Ray ray = GetAimingRay(ae.Player, sphereCastRange);
			if (Physics.Raycast(ray, out hit, sphereCastRange)) {
				// Casts at most twice. If the first hit has no CEntityScript on its collider or
				// parent, the ray restarts 0.1 units past the hit with its range reduced by that
				// step. Finding any entity script ends the loop, whether or not the entity was
				// destroyed.
				for (int i = 0; i < 2; ++i) {
					Collider hitCollider = hit.collider;
					CEntityScript entityScript = hitCollider.GetComponent<CEntityScript>();
					if (entityScript == null) {
						// Colliders with the interactor object name do not fall back to their
						// parent's script.
						if (hitCollider.gameObject.name != g.Constant.RBInteractorObjectName) {
							entityScript = hitCollider.transform.parent ? hitCollider.transform.parent.GetComponent<CEntityScript>() : null;
						}
					}
					if (entityScript != null) {
						Entity entity = entityScript.Entity;
						if (entity != null && !(entity is Player) && entity.Prototype != null) {
							entity.UDisintegrate(ae.Player);
						}
						break;
					} else {
						Vector3 point = hit.point;
						float stepOffset = 0.1f;
						Vector3 nextOrigin = point + (ray.direction * stepOffset);
						float travelled = Vector3.Distance(nextOrigin, ray.origin);
						ray.origin = nextOrigin;
						if (!Physics.Raycast(ray, out hit, sphereCastRange - travelled)) {
							break;
						}
					}
				}
			}
		}
	}
}
