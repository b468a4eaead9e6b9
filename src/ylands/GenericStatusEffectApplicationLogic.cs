/*
 * Replaces all of a player's status effects with one new effect: it removes them one at a time
 * from index 0, then adds the new instance and returns it.
 */
using UnityEngine;

namespace ylands
{
	internal class GenericStatusEffectApplicationLogic
	{
		public static StatusEffectInstance ApplyEffectOverrideAll(StatusEffect effect, Player target, Entity source)
		{
			while (target.StatusEffects.Count > 0)
			{
				WuClearStatusEffect.Fire(target, 0);
			}
			return WuAddStatusEffect.Fire(target, effect, source);
		}
	}
}
