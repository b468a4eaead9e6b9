/*
 * Player state for riding anchored on a boat: moving in turns off the character controller, shows
 * the sitting collider and sets the sit animation, and moving out reverses all three.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public class BoatAnchoredState : SimpleInOutPlayerState
    {
        private const int BinaryFormatVersion = 0;

        public override void SetupPlayerObject(CPlayerScript script, bool moveIn) {
            script.Controller.enabled = !moveIn;
            script.ModelSpecification.SittingOnGroundCollider.SetActive(moveIn);
            script.Animations.Animator.SetBool(AnimatorNameHash.Sit, moveIn);   
        }

        public override float OutTransitionTime => 1.4f;
    }
}
