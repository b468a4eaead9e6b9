/*
 * Player action that runs the throw animation while active. When it finishes on the master, it
 * throws the held item if that item is a TimedExplosive. Strength grows with hold time at 10 per
 * second, so holding for 1.5 s gives 15, which the grenade uses as its launch speed.
 */
using UnityEngine;

namespace ylands
{
	public class ThrowGrenadeAction : YAction
	{
		private const int STRENGTH_FACTOR = 10;

		public override ActionTargetFlags AllowedTargets
		{
			get
			{
				return ActionTargetFlags.UNSPECIFIED;
			}
		}

		public override void OnStartFB(ActionExecution ai)
		{
			base.OnStartFB(ai);	
			ai.Player.Script.Animations.Animator.SetBool("Throw", true);
		}
		public override void OnFinishedFB(ActionExecution ai)
		{
			base.OnFinishedFB(ai);
			ai.Player.Script.Animations.Animator.SetBool("Throw",false);
			if (g.IsMaster)
			{
				// Hold time is measured on the unpaused clock from the moment the action started.
				float strength = (YTime.UnpausedReal - ai.TStart)*STRENGTH_FACTOR;

				Item activeItem = ai.Player.ActiveItem;
				if (activeItem != null && activeItem.Entity.GetModule<TimedExplosive>() != null)
				{
					Throw(ai.Player,strength);
				}
				
				// The use cost is charged whenever an item is active, including when the item is
				// not a TimedExplosive and nothing is thrown.
				if (ai.Player.ActiveItem != null)
					ai.Player.ActiveItem.ApplyActionUseCost(ai.Player.ActiveItem.Prototype.ActionUseCost);
			}
		}

		Ray GetRay(Player player)
		{
			// The ray starts one unit above the player's transform and aims 0.15 higher than the
			// aim direction; Ray normalizes the sum.
			var rayOrigin = player.Transform.position + new Vector3( 0,1,0);
			var raydir = player.AimDirection + new Vector3(0,0.15f,0);
			return new Ray(rayOrigin, raydir);
		}

		private void Throw(Player player, float strength)
		{
			Ray ray = GetRay(player);
			// Places a new entity with the held item's prototype and variant at the player's
			// position, then dispatches the throw to all peers.
			Entity grenade = ItemUtils.PlaceItemEntity(player.ActiveItem.Prototype, EntityUtility.GetVariantDescriptor(player.ActiveItem.Entity), 1, player.Transform.rotation, player.Position);
			WuThrowGrenade.Fire(grenade,player,ray, strength);
		}
	}
}
