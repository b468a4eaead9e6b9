/*
 * Applies to the caller the first status effect whose name contains the uppercased input, with the
 * caller as both source and target. If no effect matches, nothing happens.
 */
using System;
using System.Linq;
using ylands;

namespace ylands.cc
{
	internal class CCApplyStatusEffect : ConsoleCommand
	{
		CCApplyStatusEffect()
			: base(
				"asf",
				"apply status effect")
		{
		}

		public override void Process(ExecutionContext context)
		{
			var effect = g.DB.StatusEffects.FirstOrDefault(x=>x.Name.Contains(context.Input.ToUpper()));
			if (effect != null)
			{
				effect.TryApplyTo(context.Instigator, context.Instigator);
			}
		}
	}
}
