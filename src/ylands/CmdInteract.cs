/*
 * Client command that interacts with an entity, sent by Uid, using a chosen YAction. Prediction
 * and master execution both look up the entity and let it confirm the interaction, which yields
 * the ActionUse to run. They then go through the shared act path with an entity target. On the
 * master, a refused confirmation answers INVALID_TARGET, an exception answers INTERNAL_ERROR, and
 * the Response is fired in every case.
 */
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public sealed class CmdInteract : CmdActBase
    {
        public CmdInteract()
        {
        }

        public Yuid Entity { get; private set; }

        public YAction Action { get; private set; }

        new public static void Fire(Entity entity, YAction action)
        {
            var cmd = new CmdInteract();
            cmd.Entity = entity.Uid;
            cmd.Action = action;

            IControlCommand.EnqueueLocal(cmd);
        }

        public override void OnBeforeLocalProcessing()
        {
            // Stores the context for warnings under this Sequence, with the entity resolved from
            // its Uid at this point.
            AddResultContext(Action, new ActionTarget(g.World.GetEntity(Entity)));
        }

        public override YAction GetAction()
        {
            return Action;
        }

        public override void PredictClient(Player player)
        {
            var entity = player.World.GetEntity(Entity);
            var interaction = new Interaction
            {
                Action = Action
            };
            // A refused interaction predicts nothing; the master answers INVALID_TARGET for the
            // same refusal.
            if (entity.ConfirmInteraction(player, ref interaction))
            {
                var target = new ActionTarget(entity);
                Analytics.ReportInteract_PreExecute(entity, player.ActiveItem, interaction);
                PredictCommon(player, interaction.ActionUse, target);
            }
        }

        public override void ExecuteMaster(Player player)
        {
            // Preset to INTERNAL_ERROR; each branch below overwrites it.
            RC result = RC.INTERNAL_ERROR;
            try
            {
                var entity = player.World.GetEntity(Entity);
                var interaction = new Interaction
                {
                    Action = Action
                };
                if (entity.ConfirmInteraction(player, ref interaction))
                {
                    var target = new ActionTarget(entity);
                    result = ActCommon(player, interaction.ActionUse, target, Sequence);
                }
                else
                {
                    result = RC.INVALID_TARGET;
                }

            }
            catch (Exception e)
            {
                result = RC.INTERNAL_ERROR;
                Debug.LogError(ComposeExecutionErrorReport(this, e), null);
            }
            Response.Fire(this, result);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            // Fields are read in the order Write sends them: entity Uid, then action ID.
            Entity = d.ReadYuid();
            Action = g.DB.GetAction(new AssetID(d.ReadInt()));
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteYuid(Entity);
            s.WriteInt((int)Action.ID);
        }

        new public sealed class Response : ResponseBase<Response, CmdInteract>
        {
        }
    }
}
