/*
 * On entering the state, switches the local player's camera into the camera manager's locked
 * state. On exit it leaves that state only when ReturnToFPS is set. Remote players and a missing
 * Player are ignored.
 */
using UnityEngine;

namespace ylands
{
    public class SwitchToThirdPersonCam : StateMachineBehaviour
    {
        public Player Player;

        public bool ReturnToFPS;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (Player == null)
                return;

            if (Player.IsLocal)
            {
                g.CameraMgr.EnterZeldaLockedState();
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // With ReturnToFPS false, the camera remains in the locked state after the animator
            // state ends.
            if (!ReturnToFPS)
                return;

            if (Player == null)
                return;

            if (Player.IsLocal)
            {
                g.CameraMgr.ExitZeldaLockedState();
            }
        }
    }
}
