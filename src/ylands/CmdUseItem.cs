/*
 * Client command that uses an item's action. It can be aimed at a precise pose and can swap in the
 * item's attack-override action. The Fire overloads fill in defaults: no aim, zero position and
 * identity rotation. The client predicts and the master executes the same choice of action and
 * target. The master answers with a Response whose code falls back to INTERNAL_ERROR on an
 * exception.
 */
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public sealed class CmdUseItem : CmdActBase
    {
        public CmdUseItem()
        {
        }

        public Quaternion Orientation { get; private set; }

        public Vector3 Position { get; private set; }

        public Item Item { get; private set; }

        /// <summary>
        /// When false, Position and Orientation are not used as the action's target, and the action
        /// runs with the unspecified target.
        /// </summary>
        public bool bAimed { get; private set; }

        /// <summary>
        /// Selects the prototype's AttackOverrideAction instead of its ActionUse.
        /// </summary>
        public bool bOverride { get; private set; }

        new public static void Fire(Item item)
        {
            Fire(item, false);
        }

        public static void Fire(Item item, bool bOverride)
        {
            Fire(item, Vector3.zero, Quaternion.identity, bOverride, false);
        }

        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportUseItem_PreExecute(this);
            // Stores the prototype's Action under this Sequence, with a precise target built from
            // Position and Orientation.
            AddResultContext(Item.Prototype.Action, new ActionTarget(Position, Orientation));
        }

        public override YAction GetAction()
        {
            return Item.Prototype.Action;
        }

        public static void Fire(Item item, Vector3 position, Quaternion orientation, bool bOverride, bool bAimed)
        {
            var cmd = new CmdUseItem();
            cmd.bAimed = bAimed;
            cmd.Orientation = orientation;
            cmd.Position = position;
            cmd.Item = item;
            cmd.bOverride = bOverride;
            IControlCommand.EnqueueLocal(cmd);
        }

        public override void PredictClient(Player player)
        {
            var item = Item;
            // Unaimed use passes the shared unspecified target, which CanAct accepts only for
            // actions that allow UNSPECIFIED.
            var target = bAimed ? new ActionTarget(Position, Orientation) : ActionTarget.Unspecified;
            ActionUse action = bOverride ? item.Prototype.AttackOverrideAction : item.Prototype.ActionUse;
            PredictCommon(player, action, target);
        }

        public override void ExecuteMaster(Player player)
        {
            RC result;
            try
            {
                var item = Item;
                var target = bAimed ? new ActionTarget(Position, Orientation) : ActionTarget.Unspecified;
                ActionUse action = bOverride ? item.Prototype.AttackOverrideAction : item.Prototype.ActionUse;
                result = ActCommon(player, action, target, Sequence);
            }
            catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e), null);
                result = RC.INTERNAL_ERROR;
            }
            Response.Fire(this, result);
        }

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            // Read order mirrors Write: orientation, position, item reference, aim flag, override
            // flag.
            Orientation = packet.ReadQuaternion();
            Position = packet.ReadVector3();
            // The item travels as a reference and is resolved against the local world.
            Item = packet.ReadItemReference().GetYItem(g.World);
            bAimed = packet.ReadBool();
            bOverride = packet.ReadBool();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteQuaternion(Orientation);
            packet.WriteVector3(Position);
            packet.WriteItemReference(new YItemReference(Item));
            packet.WriteBool(bAimed);
            packet.WriteBool(bOverride);
        }

        new public sealed class Response : ResponseBase<Response, CmdUseItem>
        {
        }
    }
}
