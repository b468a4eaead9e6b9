/*
 * Equips an item straight from a container. ExecuteMaster checks that the item is stored in the
 * container the sender is using and that its prototype has an equipment slot, then swaps it with
 * whatever the player has equipped in that slot. Every exit fires the response with the result
 * code.
 */
using ExitGames.Client.Photon;
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    internal class CmdContainerEquip : ControlCommandBase<CmdContainerEquip>
    {
        public enum RC
        {
            INTERNAL_ERROR = -1,

            OK = 0,
            INVALID_TARGET = 1,
            NOT_EQUIPPABLE = 2
        }

        public Yuid ContainerId;
        public Yuid ItemId;
        public EquipmentSlot TargetSlot;

        private class Response : CommandResponseBase<Response, CmdContainerEquip, RC> { }

        public CmdContainerEquip() : base() { }

        public static void Fire(ContainerModule container, Item item)
        {
            IControlCommand.EnqueueLocal(new CmdContainerEquip
            {
                ContainerId = container.Entity.Uid,
                ItemId = item.Uid
            });
        }

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            ContainerId = packet.ReadYuid();
            ItemId = packet.ReadYuid();
            // TargetSlot travels as one byte, matching the cast in Write.
            TargetSlot = (EquipmentSlot)packet.ReadByte();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteYuid(ContainerId);
            packet.WriteYuid(ItemId);
            packet.WriteByte((byte)TargetSlot);
        }

        public override void ExecuteMaster(Player player)
        {
            RC rc;
            try
            {
                var item = g.World.GetItem(ItemId);
                var entity = g.World.GetEntity(ContainerId);
                var cm = entity != null ? entity.GetModule<ContainerModule>() : null;

                if (item == null || cm == null || item.Object.Storage != entity || cm.CurrentUser != player)
                {
                    rc = RC.INVALID_TARGET;
                    goto EXIT;
                }

                // The target slot is taken from the item's prototype; EquipmentSlot.INVALID
                // answers NOT_EQUIPPABLE.
                var slot = item.Prototype.EquipSlot;

                if (slot == EquipmentSlot.INVALID)
                {
                    rc = RC.NOT_EQUIPPABLE;
                    goto EXIT;
                }

                int containerIdx = cm.Content.IndexOf(item);

                if (containerIdx == -1)
                {
                    Debug.LogError("item not in its container");
                    rc = RC.INTERNAL_ERROR;
                    goto EXIT;
                }

                var prevEquipped = player.GetEquippedItem(slot); // Either null or reference an item in his inventory

                // The swap writes the previously equipped item, or null, into the container index
                // the item occupied, then equips the item; with nothing equipped, the container
                // slot is simply emptied.
                WuContainerSlotChange.Fire(cm, containerIdx, prevEquipped);
                WuEquipmentChange.Fire(player, slot, item);
                rc = RC.OK;
            }

#pragma warning disable 168
            catch (Exception e)
#pragma warning restore 168
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
                rc = RC.INTERNAL_ERROR;
            }

        EXIT:
            Response.Fire(this, rc);
        }
    }
}
