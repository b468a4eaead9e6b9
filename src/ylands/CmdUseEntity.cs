/*
 * Client command that uses an entity, sent by Uid, through a chosen YAction. Prediction and master
 * execution both ask the entity to confirm the action, which yields the ActionUse to run. They
 * then go through the shared act path with the entity as target. On the master, a refused
 * confirmation answers INVALID_TARGET, an exception answers INTERNAL_ERROR, and the Response is
 * fired in every case.
 */
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public sealed class CmdUseEntity : CmdActBase
    {
        public CmdUseEntity()
        {
        }

        public Yuid Entity { get; private set; }

        public YAction Action { get; private set; }

        new public static void Fire(Entity entity, YAction action)
        {
            var cmd = new CmdUseEntity();
            cmd.Entity = entity.Uid;
            cmd.Action = action;

            IControlCommand.EnqueueLocal(cmd);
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
            // Confirms through ConfirmAction rather than ConfirmInteraction, and the analytics
            // report passes no item.
            if (entity.ConfirmAction(ref interaction, player))
            {
                var target = new ActionTarget(entity);
                Analytics.ReportInteract_PreExecute(entity, null, interaction);
                PredictCommon(player, interaction.ActionUse, target);
            }
        }

        public override void OnBeforeLocalProcessing()
        {
            // Stores the context for warnings under this Sequence, with the entity resolved from
            // its Uid at this point.
            AddResultContext(Action, new ActionTarget(g.World.GetEntity(Entity)));
        }

        public override void ExecuteMaster(Player player)
        {
            RC result = RC.INTERNAL_ERROR;
            try
            {
                var entity = player.World.GetEntity(Entity);
                var interaction = new Interaction
                {
                    Action = Action
                };
                // A refusal answers INVALID_TARGET without starting anything.
                if (entity.ConfirmAction(ref interaction, player))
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

        new public sealed class Response : ResponseBase<Response, CmdUseEntity>
        {
        }
    }
}
