/*
 * Ends a sit or lie. Fire queues the command, and ExecuteMaster runs Execute on the master, logs
 * any exception and always sends an empty Response. The client predicts nothing.
 */
using System;

namespace ylands {
    public sealed class CmdStandUp : ControlCommandBase<CmdStandUp> {

        public CmdStandUp() { }
        public static void Fire() {
            IControlCommand.EnqueueLocal(new CmdStandUp {
            });
        }

        public override void OnAfterLocalProcessing() {
        }

        /// <summary>
        /// Leaving a bed or sittable anchor takes priority. Otherwise a sitting or lying temporary
        /// state is cleared by setting it to null, and any other state is left alone.
        /// </summary>
        static void Execute(Player player) {
            if (player.Anchor is BedModule || player.Anchor is SittableModule)
                WuAnchorPlayer.Fire_Leave(player);
            else if (player.TemporaryState is SittingPlayerState ||
                     player.TemporaryState is LyingPlayerState)
                WuSetPlayerState.Fire(player, null);
        }

        public override void ExecuteMaster(Player player) {
            try {
                Execute(player);
            }
            catch (Exception ex) {
                UnityEngine.Debug.LogError(ComposeExecutionErrorReport(this, ex));
            }

            Response.Fire(this);
        }

        public override void PredictClient(Player player) {
        }


        public sealed class Response : EmptyResponseBase<Response, CmdStandUp> {
            public Response() { }
        }
    }
}
