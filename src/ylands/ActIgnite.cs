/*
 * Ignites timed explosives: if the action targets an entity carrying a TimedExplosive module, that
 * explosive is ignited. Otherwise the player's active item is placed as a new entity just in front
 * of them, dropped to the ground and ignited. CanPerform screens the same two cases before
 * ChangeWorldState runs.
 */
using UnityEngine;

namespace ylands
{
    public class ActIgnite : SingletonEntityActionBase<ActIgnite>
    {
        public override ActionTargetFlags AllowedTargets
        {
            get { return ActionTargetFlags.UNSPECIFIED | ActionTargetFlags.ENTITY; }
        }

        /// <summary>
        /// Casts straight down from a point one unit ahead of and two units above the transform,
        /// reaching 10 units and hitting terrain only. For example, at the origin facing +z the ray
        /// starts at (0,2,1) and finds ground down to y = -8. On a miss pos stays zero and false is
        /// returned.
        /// </summary>
        static bool GetForwardPosition(Transform transform, out Vector3 pos)
        {
            pos = Vector3.zero;

            Vector3 rayStart = transform.position + transform.forward + Vector3.up * 2;
            RaycastHit hit;
            if (Physics.Raycast(rayStart, -Vector3.up, out hit, 10f, g.Constant.LayerTerrainMask))
            {
                pos = hit.point;
                return true;
            }

            return false;
        }

        static Quaternion RandomYOrientation()
        {
            return Quaternion.Euler(new Vector3(0, Random.Range(0f, 360f), 0));
        }

        /// <summary>
        /// Returns 1 when the targeted explosive is already ignited and 0 when it is not. With no
        /// explosive target, it returns 0 if the held item carries a TimedExplosive and 1
        /// otherwise.
        /// </summary>
        public override int CanPerform(Player player, ActionTarget target)
        {
            if (target.Entity != null)
            {
                TimedExplosive timedExplosive = target.Entity.GetModule<TimedExplosive>();
                if (timedExplosive != null)
                {
                    return timedExplosive.Ignited ? 1 : 0;
                }
            }

            TimedExplosive activeExplosive = player.ActiveItem.Entity.GetModule<TimedExplosive>();
            if (activeExplosive != null)
            {
                return 0;
            }

            return 1;
        }

        public override void ChangeWorldState(ActionExecution ae)
        {
            if (ae.Target.Entity != null)
            {
                TimedExplosive timedExplosive = ae.Target.Entity.GetModule<TimedExplosive>();
                if (timedExplosive != null)
                {
                    timedExplosive.Owner = ae.Player;
                    timedExplosive.Ignite();
                    return;
                }
            }

            // The new entity spawns one unit ahead and 0.2 up, and SimulateFall settles it before
            // it is ignited.
            Vector3 pos = ae.Player.Position + ae.Player.Transform.forward + Vector3.up * 0.2f;
            Quaternion orientation = ae.Player.Orientation;

            Entity entity = global::ItemUtils.PlaceItemEntity(ae.Player.ActiveItem.Prototype,
                        default(EntityVariantDescriptor),
                        1,
                        orientation,
                        pos);

            CItemDropMovement
                        .SimulateFall(entity,
                                      true,
                                      false,
                                      false,
                                      default(global::Callback));

            TimedExplosive placedExplosive = entity.GetModule<TimedExplosive>();

            // The owner is set before Ignite, as in the targeted-entity branch.
            placedExplosive.Owner = ae.Player;

            placedExplosive.Ignite();
        }
    }
}
