/*
 * Client command that asks to perform a YAction with no target and no payload. The local client
 * stores a result context and predicts the action, then sends only the action's asset ID. The
 * master rebuilds the action from that ID and runs it through the shared act path. It answers with
 * a Response carrying the result code, and any exception becomes INTERNAL_ERROR.
 */
using System;
using UdpKit;
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public sealed class CmdAct : CmdActBase
    {
        public CmdAct()
        {
        }

        public YAction Action { get; private set; }

        new public static void Fire(YAction action)
        {
            var cmd = new CmdAct();
            cmd.Action = action;
            IControlCommand.EnqueueLocal(cmd);
        }

        public override void OnBeforeLocalProcessing()
        {
            // Stores the action under this command's Sequence, so a later failure code can show a
            // warning for the right action.
            AddResultContext(Action, ActionTarget.Unspecified);
            Analytics.ReportActing_PreExecute(this);
        }

        public override YAction GetAction()
        {
            return Action;
        }

        public override void PredictClient(Player player)
        {
            var action = new ActionUse
            {
                Payload = null,
                Prototype = Action
            };
            PredictCommon(player, action, ActionTarget.Unspecified);
        }

        public override void ExecuteMaster(Player player)
        {
            RC result;
            try
            {
                var action = new ActionUse
                {
                    Payload = null,
                    Prototype = Action
                };
                result = ActCommon(player, action, ActionTarget.Unspecified, Sequence);
            }
            catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e), null);
                result = RC.INTERNAL_ERROR;
            }
            Response.Fire(this, result);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            // Read order must mirror Write: base fields first, then the action ID.
            Action = g.DB.GetAction(new AssetID(d.ReadInt()));
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteInt((int)Action.ID);
        }

        public sealed new class Response : ResponseBase<Response, CmdAct>
        {
        }
    }
}
