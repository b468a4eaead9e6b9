/*
 * Debug command named playeranimspeed that sets the animator speed on g.Player's script from a
 * float argument.
 */
using UnityEngine;

namespace ylands.cc
{
    internal class CCTimeScale : WorldChangeConsoleCommand
    {
        private CCTimeScale()
            : base("playeranimspeed", "change player animation speeds", 1f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            float animSpeed;
            if (float.TryParse(context.Input, out animSpeed) && !FloatUtil.IsSpecialOrNegative(animSpeed))
            {
                // This uses g.Player, not context.Instigator, and flushes no property changes.
                global::ylands.g.Player.Script.Animations.Animator.speed = animSpeed;
                context.SystemMessage("timescale hack mod {0}", new object[] { animSpeed });
            }
            else
            {
                context.WarningMessage("usage: /timescale 0-10");
            }
        }
    }
}
