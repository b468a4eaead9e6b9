/*
 * While an emote animator state plays, counts it on the player and puts away any active ranged
 * weapon. On exit, unless PreserveAnimationPlay is set, it clears the animator bool named after
 * the state. It then decrements the counter and, once the count is zero and no item is active,
 * re-equips the weapon selected on the hotbar.
 */
using UnityEngine;

namespace ylands
{
    public class HideWeapon : StateMachineBehaviour {

        public Player Player;
        public bool PreserveAnimationPlay;


        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (Player == null)
                return;

            Player.Script.Animations.ActiveEmotes++;

            if (Player.ActiveRangedWeapon != null)
            {
                Player.SetActiveItem(null);
            }
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Uses the state's short name hash as the parameter hash, so this only has an effect
            // when an animator bool shares the state's name.
            if (PreserveAnimationPlay == false)
                animator.SetBool(stateInfo.shortNameHash, false);

            if (Player == null)
                return;

            // The counter is decremented on every exit; the hotbar weapon is re-equipped only when
            // no item is active.
            Player.Script.Animations.ActiveEmotes--;
            if (Player.ActiveItem == null)
            {
                // With overlapping emotes, only the last one to exit re-equips the weapon.
                if (Player.Script.Animations.ActiveEmotes == 0)
                {
                    if (Player.IsWeaponSelectedOnHotbar)
                    {
                        Player.SetActiveItem(Player.GetActiveHotbarSlot().Item);
                    }
                }
            }
        }
    }
}
