/*
 * Sitting on the ground: entering disables the controller, turns on the ground-sitting collider
 * and sets Sit while clearing Sleep, and the 1.4-second out time becomes the locked fall after
 * leaving.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands 
{
	public class SittingPlayerState : SimpleInOutPlayerState
	{
		const int BinaryFormatVersion = 0;
    
		public override void SetupPlayerObject(CPlayerScript script, bool moveIn)
		{
			script.Controller.enabled = !moveIn;
			script.ModelSpecification.SittingOnGroundCollider.SetActive(moveIn);
			script.Animations.Animator.SetBool(AnimatorNameHash.Sit, moveIn);
			if(moveIn)
				script.Animations.Animator.SetBool(AnimatorNameHash.Sleep, false);
		}

		public override float OutTransitionTime => 1.4f;
	}
}
