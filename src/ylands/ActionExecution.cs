/*
 * Holds the per-run state of one action through start, ticks and finish: actor, action, target,
 * timing, iteration count and animation progress. A prototype that names an animation layer makes
 * the run animation-based. Such a run reads its progress from the animator and learns completion
 * through a callback that matches one named animation event. Other runs measure progress from
 * elapsed unpaused time against Duration.
 */
using System;
using UnityEngine;

namespace ylands
{
    public class ActionExecution
    {
        public readonly ActionExecutionMode Mode;
        public readonly ActionUse Action;
        public readonly Player Player;
        public ActionTarget Target;
        public readonly int Sequence;
        /// <summary>
        /// Entity version captured at start, which later validity checks compare with the target's
        /// current version.
        /// </summary>
        public int TargetVersion;
        public float TStart;
        public float TCurrentIterationStart;
        public int CurrentIteration;
        public ArtKit Art;
        public object LocalCustomData;
        public bool Interrupted;
        public float Duration;
        public int TicksToExecute;
        public float AnimationStateProgress;
        public bool AnimationEventFired;
        public Action<Unit, string> OnAnimEvent;
        string AnimEventName;
        public bool AnimationBased;

        public ActionExecution()
        {
        }

        public ActionExecution(Player player, ActionUse action, ActionTarget target, int sequence, ActionExecutionMode mode)
        {
            Player = player;
            Action = action;
            Target = target;
            Sequence = sequence;
            Mode = mode;
            AnimationBased = action.Prototype.AnimationLayer.Length > 0;
            if (AnimationBased)
            {
                AnimEventName = action.Prototype.AnimationEvent;
                OnAnimEvent = delegate (Unit unit, string name)
                {
                    if (name == AnimEventName)
                        AnimationEventFired = true;
                };
            }
        }

        public float GetProgress()
        {
            if (AnimationBased)
                return AnimationStateProgress;
            // Fraction of the current iteration elapsed; e.g. 0.5 s into a 2 s Duration gives
            // 0.25.
            var it = (YTime.UnpausedReal - TCurrentIterationStart) / Duration;
            return it;
        }
    }
}
