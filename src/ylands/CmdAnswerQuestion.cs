/*
 * Carries a player's typed answer to a question back to the master. WuAskPlayerQuestion is sent by
 * the master to a single player's connection, and on that client it opens the text input panel.
 * Either submitting or cancelling fires CmdAnswerQuestion, with cancel sending an empty string.
 * The master passes the answer to the play scripts and replies to the issuing connection with an
 * RC.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    internal class CmdAnswerQuestion : ControlCommandBase<CmdAnswerQuestion>
    {
        private string Answer;

        public static void Fire(string answer)
        {
            IControlCommand.EnqueueLocal(new CmdAnswerQuestion
            {
                Answer = answer
            });
        }

        /// <summary>
        /// Runs on the master. Any exception from the script handler is logged and becomes
        /// INTERNAL_ERROR, and a Response is fired in both cases, so the issuer gets a reply either
        /// way.
        /// </summary>
        public override void ExecuteMaster(Player player)
        {
            RC rc;
            try
            {
                g.PlayScripts.ResponseFromPlayer(player, Answer);
                rc = RC.OK;
            }
            catch (System.Exception e)
            {
                rc = RC.INTERNAL_ERROR;
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }
            Response.Fire(this, rc);
        }

        /// <summary>
        /// Reads the answer after the base id and movement data, in the same order that Write emits
        /// them.
        /// </summary>
        public override void Read(UdpKit.UdpPacket packet)
        {
            base.Read(packet);
            Answer = packet.ReadString();
        }

        public override void Write(UdpKit.UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteString(Answer);
        }

        public enum RC
        {
            OK,
            INTERNAL_ERROR,
        }

        ////////////////////////////////////////////////////////////////////////////////
        // response

        public sealed class Response : CommandResponseBase<Response, CmdAnswerQuestion, RC> { }
    }

    internal class WuAskPlayerQuestion : WorldUpdate
    {
        public static void Fire(Player responder, string questioner, string question)
        {
            Dispatch(new WuAskPlayerQuestion
            {
                Question = question,
                Questioner = questioner,
                _exclusiveTarget = responder
            });
        }

        protected override void DoSerialize(BinarySerializer s)
        {
            s.Write(Questioner);
            s.Write(Question);
        }

        protected override void DoDeserialize(BinaryDeserializer d)
        {
            Questioner = d.ReadString();
            Question = d.ReadString();
        }

        public string Questioner;
        public string Question;

        /// <summary>
        /// This field is not serialized, so it only has a value on the dispatching side, where
        /// Filter uses it to send the update to the responder's connection alone.
        /// </summary>
        private Player _exclusiveTarget;

        public override bool Filter(ylands.mp.ServerToClientConnection connection)
        {
            return connection.Player == _exclusiveTarget;
        }
        
        public override void NotifyLocalListeners(ClientGameState state)
        {
            ShowInputField();
            base.NotifyLocalListeners(state);
        }

        private void ShowInputField()
        {
            CSingleton<ylands.gui.YGUICanvas>.Instance.TextInputPanel.Init(SendAnswer, string.Empty, Questioner, Question, CancelAnswer, true, 150, true);
            CSingleton<ylands.gui.YGUIPanelManager>.Instance.ShowPanel(CSingleton<ylands.gui.YGUICanvas>.Instance.TextInputPanel);
        }

        private void SendAnswer(string answer)
        {
            CmdAnswerQuestion.Fire(answer);
        }

        /// <summary>
        /// Cancelling still answers, with an empty string, so the script side receives a response
        /// either way.
        /// </summary>
        private void CancelAnswer()
        {
            CmdAnswerQuestion.Fire(string.Empty);
        }
    }
}
