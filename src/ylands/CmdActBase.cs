/*
 * Shared machinery for player action commands: validation, the start-tick-finish lifecycle of an
 * ActionExecution, and returning result codes to the issuing client. On the master, ActCommon
 * starts a run and broadcasts a proxy update so other remote clients replay it, while the owning
 * client predicts with PredictCommon. Each finish applies the world change or prediction and fires
 * feedback and callbacks. It may then restart an auto-repeating action, and on the master it sends
 * a LocalResult. Codes arrive through that result or through a command Response and are matched to
 * pending contexts keyed by command sequence.
 */
using System.Collections.Generic;
using ylands.mp;
using ylands.persistence;
using UdpKit;
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

namespace ylands
{
    public abstract class CmdActBase : IControlCommand
    {
        /// <summary>
        /// Remembers what a locally issued command tried, so a returned code can be shown against
        /// the right action and target.
        /// </summary>
        struct LocalResultContext
        {
            public YAction Action;
            public ActionTarget Target;
        }

        /// <summary>
        /// Keyed by command Sequence. An entry is added before local processing and removed when
        /// its code is handled; a repeated sequence overwrites the older entry.
        /// </summary>
        static Dictionary<int, LocalResultContext> PendingResults = new Dictionary<int, LocalResultContext>();

        protected ActionExecution PredictionContext;

        protected CmdActBase()
        {
        }

        public abstract YAction GetAction();

        public override bool ExecuteAlways => PredictionContext != null;

        /// <summary>
        /// Looks up the context for a sequence and consumes it; a code with no stored context is
        /// only logged.
        /// </summary>
        private static void ExecuteResultAction(RC rc, int sequence)
        {
            LocalResultContext ctx;
            if (PendingResults.TryGetValue(sequence, out ctx))
            {
                HandleErrorCode_Local(rc, ctx.Action, g.Player, ctx.Target);
                PendingResults.Remove(sequence);
            }
            else
                Debug.LogErrorFormat("No result context available for sequence {0}", sequence);           
        }

        protected void AddResultContext(YAction action, ActionTarget target)
        {
            PendingResults[Sequence] = new LocalResultContext { Action = action, Target = target };
        }

        /// <summary>
        /// Drops all pending contexts, so sequences stored before this point get no warning.
        /// </summary>
        [ExecuteOnYlandSceneStartup]
        static void ClearPendingResults()
        {
            PendingResults.Clear();
        }

        #region checkers

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: player state (skipped when
        /// ignoreCanAct is set), cooldown, allowed target kind, use cost, entity validity and
        /// version, then the prototype's own CanPerform. A nonzero CanPerform code also fires
        /// failure feedback and OnActFailed and is shifted past CAN_PERFORM_ERROR_CODE_BEGIN; e.g.
        /// code 3 becomes 11. A null version skips the version comparison.
        /// </summary>
        public static RC CanAct(Player player, bool ignoreCanAct, ActionUse au, ActionTarget target, int? version)
        {
            if (!ignoreCanAct)
            {
                if (!player.CanInitiateAction)
                {
                    return RC.CANT_ACT;
                }
                if (player.Motion.Type == MotionType.WALK && !au.Prototype.AllowMovement)
                {
                    return RC.CANT_ACT;
                }
                if (player.IsMounted() && !au.Prototype.CanBeExecutedWhileMounted)
                {
                    return RC.CANT_ACT;
                }
            }

            if (au.Prototype.IsCooldownActive)
            {
                return RC.COOLDOWN_ACTIVE;
            }

            // AllowedTargets is a flag mask; e.g. an entity-only action rejects PRECISE and
            // UNSPECIFIED targets here.
            if ((au.Prototype.AllowedTargets & target.TargetType) == 0)
            {
                return RC.INVALID_TARGET;
            }

            // The default cost type means the action costs nothing, so no active item is required.
            if (au.Cost.Type != default(ItemActionUseCostType))
            {
                if (player.ActiveItem == null || !ItemExt.SatifiesUseCost(player, player.ActiveItem, au.Cost))
                {
                    return au.Cost.Type == ItemActionUseCostType.CHARGE_LOSS ? RC.UNSATISFIED_ACTION_USE_COST_CHARGE : RC.UNSATISFIED_ACTION_USE_COST_DEFAULT;
                }
            }

            if (target.IsEntity)
            {
                if (!target.Entity.IsValidInteractionTarget)
                {
                    return RC.INVALID_TARGET;
                }
                // Fails when the entity's version differs from the one passed in, such as the
                // version captured when the run started.
                if (version != null && (target.Entity.Version != version.GetValueOrDefault() || version == null))
                {
                    return RC.INVALID_TARGET;
                }
            }

            int rc = au.Prototype.CanPerform(player, target);
            if (rc != 0)
            {
                au.Prototype.OnFailFB(player, target);
                player.Callbacks.OnActFailed.Invoke(au.Prototype, player, target);
                return (RC)((int)RC.CAN_PERFORM_ERROR_CODE_BEGIN + rc);
            }

            return RC.OK;
        }
        #endregion

        /// <summary>
        /// World update that the master sends when an action starts, so other players' clients
        /// replay it as a proxy execution.
        /// </summary>
        class WuProxyBeginAction : EntityScopedWorldUpdateBase
        {
            public YAction Action;

            public ActionTarget Target;

            public WuProxyBeginAction()
            {
            }

            new public static void Fire(Player player, YAction action, ActionTarget target)
            {
                var wu = new WuProxyBeginAction();
                // The update is scoped to the acting player's entity, which UpdateClientState
                // looks up again by this id.
                wu._entityId = player.Uid;
                wu.Action = action;
                wu.Target = target;
                Dispatch(wu);
            }

            protected override void DoSerialize(ylands.persistence.BinarySerializer s)
            {
                base.DoSerialize(s);
                s.Write(Action.ID);
                // The target kind is written first and decides which fields follow; DoDeserialize
                // reads them in the same order.
                s.Write((int) Target.TargetType);
                if (Target.IsEntity)
                    s.Write(Target.Entity.Uid);
                else if (Target.IsPrecise)
                {
                    s.Write(Target.PrecisePosition);
                    s.Write(Target.PreciseOrientation);
                }
            }

            protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
            {
                base.DoDeserialize(d);
                Action = g.DB.GetAction(new AssetID(d.ReadInt()));
                var type = (ActionTargetFlags) d.ReadInt();
                // Entity targets resolve by Uid in the local world; any kind other than ENTITY or
                // PRECISE becomes the shared unspecified target.
                if (type == ActionTargetFlags.ENTITY)
                    Target = new ActionTarget(g.World.GetEntity(new Yuid(d.ReadUInt())));
                else if (type == ActionTargetFlags.PRECISE)
                    Target = new ActionTarget(d.ReadVector3(), d.ReadQuat());
                else
                    Target = ActionTarget.Unspecified;
            }

            public override bool Filter(ServerToClientConnection connection)
            {
                // Skips the local connection and the acting player's own connection, whose client
                // runs its own prediction.
                return !connection.IsLocal && connection.Player.Uid != _entityId;
            }

            public override bool UpdateClientState(ClientGameState state)
            {
                // Replays only when the player exists and has a game object. The proxy run uses
                // sequence 0 and is ticked once at once. Returns false in every case.
                var player = g.World.GetEntity(_entityId) as Player;
                if (player != null && player.GO != null)
                {
                    var action = new ActionUse { Prototype = Action };
                    var execution = new ActionExecution(player, action, Target, 0, ActionExecutionMode.Proxy);
                    StartAction(execution);
                    TickAction(execution);
                }
                return false;
            }
        }

        #region executors

        /// <summary>
        /// Master path. A successful start broadcasts the proxy update, and a timed action is
        /// ticked once at once, which finishes it if its tick count is zero. Animation-based runs
        /// wait for their own ticks. Only the start code is returned; the final outcome goes out
        /// later through LocalResult.
        /// </summary>
        public static RC ActCommon(Player player, ActionUse action, ActionTarget target, int sequence)
        {
            var ea = new ActionExecution(player, action, target, sequence, ActionExecutionMode.Master);
            var rc = StartAction(ea);
            if (rc == RC.OK)
            {
                WuProxyBeginAction.Fire(ea.Player, ea.Action.Prototype, ea.Target);

                if (!ea.AnimationBased) TickAction(ea);
            }
            return rc;
        }

        /// <summary>
        /// Client prediction: starts the run in LocalPrediction mode with sequence 0, with no proxy
        /// broadcast and no immediate tick.
        /// </summary>
        public static RC PredictCommon(Player player, ActionUse action, ActionTarget target)
        {
            var ea = new ActionExecution(player, action, target, 0, ActionExecutionMode.LocalPrediction);
            var rc = StartAction(ea);
            return rc;
        }

        /// <summary>
        /// Returns false when the player's state forbids acting, or when the player walks during an
        /// action that does not allow movement.
        /// </summary>
        bool CanContinueActionBasedOnState(Player player, YAction action)
        {
            if (!player.CurrentStateAllowsActing)
            {
                return false;
            }
            if (player.Motion.Type == MotionType.WALK && !action.AllowMovement)
            {
                return false;
            }
            return true;
        }

        public static void TickAction(ActionExecution ea)
        {
            if (!ea.AnimationBased)
                TickTimedAction(ea);
            else
                TickAnimationAction(ea);
        }


        /// <summary>
        /// Counts down TicksToExecute and revalidates on each tick that still has a count. It
        /// finishes when the count was already zero or a check fails. E.g. Duration 0.1 with
        /// fixedDeltaTime 0.02 gives 5 ticks, so the sixth call finishes with OK.
        /// </summary>
        public static void TickTimedAction(ActionExecution ea)
        {
            RC validityRc = RC.OK;
            if (ea.TicksToExecute > 0)
            {
                ea.TicksToExecute--;
                // Proxy players are not checked against CurrentStateAllowsActing, only against
                // CanAct with player-state checks bypassed.
                if (!ea.Player.IsProxy && !ea.Player.CurrentStateAllowsActing)
                    validityRc = RC.INTERRUPTED;
                else
                    validityRc = CanAct(ea.Player, true, ea.Action, ea.Target, ea.TargetVersion);
                if (validityRc == RC.OK)
                    return;
            }

            FinishAction(ea, validityRc);
        }

        /// <summary>
        /// Applies the world change once the matching animation event has fired, then watches the
        /// animator layer. Progress is the fractional part of the state's normalized time. A drop
        /// in that value means the state looped past its start, which finishes the run; e.g. 0.95
        /// followed by 0.05 sets crossed. Transitioning into the state resets progress to 0. Being
        /// in neither state returns without finishing, unless validation failed.
        /// </summary>
        static void TickAnimationAction(ActionExecution ea)
        {
            RC validityRc = RC.OK;

            var animator = ea.Player.Script.Animations.Animator;
            int layer = animator.GetLayerIndex(ea.Action.Prototype.AnimationLayer);

            var currentStateInfo = animator.GetCurrentAnimatorStateInfo(layer);
            var nextStateInfo = animator.GetNextAnimatorStateInfo(layer);

            string stateName = ea.Action.Prototype.AnimationState;

            // For animation-based runs the world change happens here, not in FinishAction;
            // clearing the flag makes each fired event apply the change once.
            if (ea.AnimationEventFired)
            {
                if (ea.Mode == ActionExecutionMode.Master)
                {
                    ea.Action.Prototype.ChangeWorldState(ea);
                    if (ea.Player.ActiveItem != null)
                    {
                        ea.Player.ActiveItem.ApplyActionUseCost(ea.Action.Cost);
                    }
                }
                else
                {
                    ea.Action.Prototype.PredictWorldChange(ea, true);
                }

                ea.Action.Prototype.OnFinishedFB(ea);
                ea.AnimationEventFired = false;
            }

            bool crossed = false;
            if (!ea.Player.IsProxy && !ea.Player.CurrentStateAllowsActing)
                validityRc = RC.INTERRUPTED;
            else
                validityRc = CanAct(ea.Player, true, ea.Action, ea.Target, ea.TargetVersion);

            if (validityRc == RC.OK)
            {
                // check if we are in the state that interests us now
                if (currentStateInfo.IsName(stateName))
                {
                    // check if we reached the end of the state during long enough step                    
                    var mask = currentStateInfo.normalizedTime % 1f;
                    // crossed initial time
                    if (ea.AnimationStateProgress > mask) crossed = true;
                    // Keeping the new value lets the next tick detect the wrap.
                    ea.AnimationStateProgress = mask;
                }
                else if (nextStateInfo.IsName(stateName))
                {
                    ea.AnimationStateProgress = 0f;
                }
                else
                    return; // not in the correct state, nor transiting to it
            }

            // crossed initial time stamp - we have finished
            if (crossed || validityRc != RC.OK)
                FinishAction(ea, validityRc);
        }      

        public static void InterruptAction(ActionExecution ea)
        {
            FinishAction(ea, RC.INTERRUPTED);
        }

        /// <summary>
        /// Validates with player-state checks bypassed and no version. It then sets this run as the
        /// player's executing action and stamps the times, with TStart set only on the first
        /// iteration. It also captures the target version and calls the prototype's Start before
        /// deriving the tick count. E.g. Duration 0.5 with fixedDeltaTime 0.02 gives 25 ticks, and
        /// a negative Duration gives 0.
        /// </summary>
        static RC StartAction(ActionExecution execution)
        {
            var rc = CanAct(execution.Player, true, execution.Action, execution.Target, null);

            if (rc == RC.OK)
            {
                execution.Player.ExecutingAction = execution;

                if (execution.CurrentIteration == 0)
                    execution.TStart = YTime.UnpausedReal;
                execution.TCurrentIterationStart = YTime.UnpausedReal;
                if (execution.Target.IsEntity)
                    execution.TargetVersion = execution.Target.Entity.Version;

                execution.Action.Prototype.Start(execution);                
                // Computed after Start, so the tick count reflects any Duration that Start sets.
                execution.TicksToExecute = Mathf.CeilToInt(Math.Max(0, execution.Duration) / Time.fixedDeltaTime);

                if (execution.Mode == ActionExecutionMode.Master && execution.Target.IsEntity)
                    execution.Target.Entity.Touch();

                execution.Action.Prototype.OnStartFB(execution);
                execution.Player.Callbacks.OnActStart.Invoke(execution, 0f);

                if (execution.AnimationBased)
                {
                    execution.Player.OnAnimationEvent += execution.OnAnimEvent;
                }
            }
            return rc;
        }

        /// <summary>
        /// Ends one iteration. On success, a timed run applies the world change and item use cost
        /// on the master, or the prediction elsewhere. Callbacks and feedback run inside a try, so
        /// a throwing listener does not stop the remaining steps. A successful auto-repeat restarts
        /// the same execution and returns without reporting. Otherwise the master sends LocalResult
        /// and the player's executing action is cleared if it is still this one.
        /// </summary>
        static void FinishAction(ActionExecution ea, RC rc)
        {
            if (rc == RC.OK && !ea.AnimationBased)
            {
                if (ea.Mode == ActionExecutionMode.Master)
                {
                    ea.Action.Prototype.ChangeWorldState(ea);
                    if (ea.Player.ActiveItem != null)
                    {
                        ea.Player.ActiveItem.ApplyActionUseCost(ea.Action.Cost);
                    }
                }
                else
                {
                    ea.Action.Prototype.PredictWorldChange(ea, true);
                }
            }

            // Unsubscribes before any restart, and StartAction subscribes again, so each iteration
            // holds at most one subscription.
            if (ea.OnAnimEvent != null)
            {
                ea.Player.OnAnimationEvent -= ea.OnAnimEvent;
            }

            try
            {
                if (rc != RC.OK)
                {
                    ea.Interrupted = true;
                    ea.Player.Callbacks.OnActInterrupted.Invoke(ea, 0f);
                    ea.Action.Prototype.OnInterruptFB(ea);
                }

                if (!ea.AnimationBased)
                {
                    ea.Action.Prototype.OnFinishedFB(ea);
                }

                ea.Player.Callbacks.OnActEnd.Invoke(ea, 1f);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (ea.Mode == ActionExecutionMode.Master && ea.Target.IsEntity)
                ea.Target.Entity.Touch();

            // only try auto repeats if action succeeded this time, otherwise the auto repeat would cause an infinite recursion
            if (ea.Action.Prototype.AutoRepeat && rc == RC.OK)
            {
                // Raising CurrentIteration makes StartAction keep the original TStart. A failed
                // restart reports its new code as an interruption and falls through to the result
                // report.
                ea.CurrentIteration++;
                rc = StartAction(ea);
                if (rc == RC.OK)
                    return;
                else
                {
                    ea.Interrupted = true;
                    ea.Player.Callbacks.OnActInterrupted.Invoke(ea, 0f);
                    ea.Action.Prototype.OnInterruptFB(ea);
                }
            }
            else if(ea.AnimationBased)
                ea.Action.Prototype.ToggleAnimation(ea, false);

            // A successful auto-repeat returns before this point, so the issuing player gets one
            // report when the repeated run finally ends.
            if (ea.Mode == ActionExecutionMode.Master)
            {
                LocalResult.Fire(ea.Player, rc, ea.Sequence);
            }

            // Another execution may have replaced this one as the player's current action, so the
            // field is cleared only while it still points here.
            if (ea == ea.Player.ExecutingAction)
                ea.Player.ExecutingAction = null;
        }
        #endregion

        /// <summary>
        /// World update sent only to the acting player's connection, carrying the final code and
        /// command sequence; on arrival it resolves the pending context.
        /// </summary>
        public class LocalResult : WorldUpdate
        {
            public RC Code;

            public int Sequence;

            public LocalResult()
            {
            }

            /// <summary>
            /// Not serialized; only Filter uses it, on the sending side.
            /// </summary>
            private Player _exclusiveTarget;

            new public static void Fire(Player player, RC code, int sequence)
            {
                var wu = new LocalResult();
                wu._exclusiveTarget = player;
                wu.Code = code;
                wu.Sequence = sequence;
                Dispatch(wu);
            }

            protected override void DoDeserialize(BinaryDeserializer d)
            {
                Code = (RC)d.ReadInt();
                Sequence = d.ReadInt();
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                s.Write((int)Code);
                s.Write(Sequence);
            }

            public override bool Filter(ServerToClientConnection connection)
            {
                return _exclusiveTarget == connection.Player;
            }

            public override void NotifyLocalListeners(ClientGameState state)
            {
                ExecuteResultAction(Code, Sequence);
                base.NotifyLocalListeners(state);
            }
        }

        /// <summary>
        /// Codes above CAN_PERFORM_ERROR_CODE_BEGIN carry an action-specific CanPerform code offset
        /// by 8.
        /// </summary>
        public enum RC
        {
            INTERNAL_ERROR = -1,
            OK = 0,
            CANT_ACT = 1,
            UNSATISFIED_ACTION_USE_COST_DEFAULT = 2,
            UNSATISFIED_ACTION_USE_COST_CHARGE = 3,
            INVALID_TARGET = 4,
            ILLEGAL_ACTION = 5,
            INTERRUPTED = 6,
            COOLDOWN_ACTIVE = 7,

            CAN_PERFORM_ERROR_CODE_BEGIN = 8
        }

        /// <summary>
        /// OK goes straight to the action's local handler with code 0. Known failure codes show a
        /// localized warning, and INTERRUPTED stays silent. Codes above
        /// CAN_PERFORM_ERROR_CODE_BEGIN are shifted back and passed to the action; e.g. 11 yields
        /// 3.
        /// </summary>
        public static void HandleErrorCode_Local(RC Result, YAction Action, Player player, ActionTarget target)
        {
            if (Result == RC.OK)
            {
                Action.OnResult_Local(0, player, target);
                return;
            }

            switch (Result)
            {
                case RC.INTERNAL_ERROR:
                    gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.failed", false));
                    break;
                case RC.ILLEGAL_ACTION:
                    gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.failed", false));
                    break;
                case RC.UNSATISFIED_ACTION_USE_COST_DEFAULT:
                    gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.failed", false));
                    break;
                case RC.UNSATISFIED_ACTION_USE_COST_CHARGE:
                    gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.notEnoughCharge", false));
                    break;
                case RC.INVALID_TARGET:
                    gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.invalidTarget", false));
                    break;
                case RC.CANT_ACT:
                    gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.actionCurrUnavailable", false));
                    break;
                case RC.INTERRUPTED:
                    break;
                case RC.COOLDOWN_ACTIVE:
                    gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.actionCooldownActive", false));
                    break;
            }

            if (Result > RC.CAN_PERFORM_ERROR_CODE_BEGIN)
            {
                var customCode = Result - RC.CAN_PERFORM_ERROR_CODE_BEGIN;
                Action.OnResult_Local(customCode, player, target);
            }
        }

        /// <summary>
        /// Response base for act commands. After pairing with the originating command, only
        /// failures are routed to the pending context, because a successful start is reported later
        /// through LocalResult. A paired response notifies subscribers whether or not the code is
        /// OK.
        /// </summary>
        public abstract class ResponseBase<T, C> : CommandResponseBase<T, C, RC>
          where T : ResponseBase<T, C>, new()
          where C : CmdActBase
        {
            protected ResponseBase()
            {
            }

            public override void NotifyLocalListeners(ClientGameState state)
            {
                if (PairWithSourceCommand(state))
                {
                    if (Result != RC.OK)
                    {
                        CmdActBase.ExecuteResultAction(Result, Command.Sequence);
                    }
                    InvokeSubscribers();
                }
            }
        }
    }
}
