/*
 * Lets a player sit or lie down on the ground. Fire queues the command locally with the chosen
 * pose. ExecuteMaster runs Execute on the master and always answers with a Response that carries a
 * result code. Response.RespondLocal then reacts on the issuing client. Execute accepts only
 * players who are walking or animation-locked, who can move, and who are either in no temporary
 * state or in the opposite pose; it then hands the new state to WuSetPlayerState. Read and Write
 * carry the single Sit flag after the base fields.
 */
using System;

namespace ylands {
    /// <summary>
    /// Player sit-down or lie-down command
    /// </summary>
    public sealed class CmdSitOrLieOnLand : ControlCommandBase<CmdSitOrLieOnLand> {
        public CmdSitOrLieOnLand() {
        }

        public bool Sit { get; private set; }
        public static void Fire(bool sit) {
            IControlCommand.EnqueueLocal(
                new CmdSitOrLieOnLand {
                    Sit = sit,
                });
        }

        public static RC Execute(Player player, bool sit, bool isFirstExecution) {
            if (player.Motion.Type != MotionType.WALK
                && player.Motion.Type != MotionType.ANIMATION_LOCKED) {
                return RC.CANT_SIT_IN_THIS_STATE;
            }

            if (!player.CanMove) {
                return RC.CANT_SIT_IN_THIS_STATE;
            }

            // An existing temporary state blocks the command unless it is the other pose: sitting
            // may switch to lying and lying may switch to sitting. Asking for the pose already
            // held, or having any other temporary state, is refused.
            if (player.TemporaryState != null) {
                if (player.TemporaryState is SittingPlayerState && !sit)
                    ;
                else if (player.TemporaryState is LyingPlayerState && sit)
                    ;
                else {
                    return RC.CANT_SIT_IN_THIS_STATE;
                }
            }

            WuSetPlayerState.Fire(player,
                (sit) ? (ITemporaryPlayerState)new SittingPlayerState() : new LyingPlayerState());
            return RC.OK;
        }

        public override void ExecuteMaster(Player player) {
            // Stays INTERNAL_ERROR if Execute throws, so the client still receives a response.
            var result = RC.INTERNAL_ERROR;
            try {
                result = Execute(player, Sit, IsFirstExecution);
            }
            catch (Exception ex) {
                UnityEngine.Debug.LogError(ComposeExecutionErrorReport(this, ex));
            }

            Response.Fire(this, result);
        }

        public override void PredictClient(Player player) {
        }

        public override void Read(UdpKit.UdpPacket d) {
            base.Read(d);
            Sit = d.ReadBool();
        }

        public override void Write(UdpKit.UdpPacket s) {
            base.Write(s);
            s.WriteBool(Sit);
        }

        public sealed class Response :
            CommandResponseBase<Response, CmdSitOrLieOnLand, RC> {
            public Response() { }

            public static void RespondLocal(Response response) {
                switch (response.Result) {
                    case RC.CANT_SIT_IN_THIS_STATE:
                        gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.cantDoThatNow"));
                        break;
                    // INTERNAL_ERROR and OK both disable the placer, copy-paster and wire putter;
                    // only CANT_SIT_IN_THIS_STATE shows the warning.
                    case RC.INTERNAL_ERROR:
                    case RC.OK:
                        g.Placer.Disable(false, false);
                        g.CopyPaster.Disable();
                        g.WirePutter.Disable();
                        break;
                    default:
                        CDebug.UnhandledCase(response.Result);
                        break;
                }
            }
        }

        public enum RC {
            INTERNAL_ERROR = -1,
            OK,
            CANT_SIT_IN_THIS_STATE,
        }
    }
}
