/*
 * Moves the player to the ladder module's exit point for the player's current position, using that
 * point's position and rotation.
 */
using UnityEngine;

namespace ylands {
	public class ClimbLadderAction : SingletonEntityActionBase<ClimbLadderAction> {
		public override ActionTargetFlags AllowedTargets {
			get {
				return ActionTargetFlags.ENTITY;
			}
		}
		
		public override void ChangeWorldState(ActionExecution ae) {
			Entity ladder = ae.Target.Entity;
			LadderModule ladderModule = ladder.GetModule<LadderModule>();

			Transform tr = ladderModule.GetExitPosition(ae.Player.Position);
			ae.Player.RelocateAndOrientate(tr.position, tr.eulerAngles, true);
		}
	}
}
