/*
 * Blocks shooting while this animator state is active: IsReadyToShoot is cleared on enter and set
 * on exit. Without an assigned Player it does nothing.
 */
using UnityEngine;

namespace ylands
{
    public class LockShooting : StateMachineBehaviour {

        public Player Player;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (Player != null)
            {
                Player.IsReadyToShoot = false;
            }
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (Player != null)
            {
                Player.IsReadyToShoot = true;
            }
        }
    }
}
