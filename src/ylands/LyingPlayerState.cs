/*
 * Lying on the ground: entering disables the controller, turns on the ground-lying collider and
 * sets Sleep while clearing Sit, and the 2-second out time becomes the locked fall after leaving.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class LyingPlayerState : SimpleInOutPlayerState
	{
		const int BinaryFormatVersion = 0;
    
		public override void SetupPlayerObject(CPlayerScript script, bool moveIn)
		{
			script.Controller.enabled = !moveIn;
			script.ModelSpecification.LyingOnGroundCollider.SetActive(moveIn);
			script.Animations.Animator.SetBool(AnimatorNameHash.Sleep, moveIn);
			if(moveIn)
				script.Animations.Animator.SetBool(AnimatorNameHash.Sit, false);
		}

		public override float OutTransitionTime => 2;
	}
}
