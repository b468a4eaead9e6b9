/*
 * Entity action that operates a catapult through a timed action: starting it sends a draw command
 * with the placing-zone entities, and finishing it sends the release.
 */
using UnityEngine;

namespace ylands
{
    public class CatapultFireAction : SingletonEntityActionBase<CatapultFireAction>
    {
        public CatapultFireAction()
        {
        }

        public override ActionTargetFlags AllowedTargets
        {
            get { return ActionTargetFlags.ENTITY; }
        }

        public override int CanPerform(Player player, ActionTarget target)
        {
            // Returns 1 when the target has no entity or no Catapult module, and 0 otherwise; no
            // other condition is checked.
            Catapult catapult = target.Entity?.GetModule<Catapult>();
            if (catapult == null)
                return 1;

            return 0;
        }

        public override void OnStartFB(ActionExecution ai)
        {
            base.OnStartFB(ai);
            Catapult catapult = ai.Target.Entity?.GetModule<Catapult>();

            if (catapult != null)
            {
                CmdCatapultDraw.Fire(catapult, catapult.GetEntitiesFromPlacingZone());
            }
        }

        public override void OnFinishedFB(ActionExecution ai)
        {
            base.OnFinishedFB(ai);

            Debug.Log("OnFinishedFB");

            // The module is looked up again here instead of being kept from OnStartFB, so a target
            // that lost its Catapult in between sends nothing.
            Catapult catapult = ai.Target.Entity?.GetModule<Catapult>();

            if (catapult != null)
            {
                CmdCatapultRelease.Fire(catapult);
            }

        }
    }
}
