/*
 * Removes every status effect from the acting player, always at index 0, until none remain. Each
 * removal is replicated separately.
 */
using UnityEngine;

namespace ylands
{
	internal class ClearStatusEffectsAction : YAction
	{
		public override ActionTargetFlags AllowedTargets
		{
			get
			{
				return ActionTargetFlags.UNSPECIFIED;
			}
		}

		public override void ChangeWorldState(ActionExecution ai)
		{
			while (ai.Player.StatusEffects.Count > 0)
			{
				WuClearStatusEffect.Fire(ai.Player, 0);
			}
		}
	}
}
