/*
 * Deletes an item from a container on the master: Fire queues the container and item ids, Read and
 * Write carry them, and ExecuteMaster removes the item from the world once the checks pass, then
 * fires the response with the result code.
 */
using ExitGames.Client.Photon;
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    internal class CmdContainerDestroyEntry : ControlCommandBase<CmdContainerDestroyEntry>
    {
        public enum RC
        {
            INTERNAL_ERROR = -1,

            OK = 0,
            INVALID_TARGET = 1
        }

        public Yuid ContainerId;
        public Yuid ItemId;

        private class Response : CommandResponseBase<Response, CmdContainerDestroyEntry, RC> {}

        public CmdContainerDestroyEntry() : base() { }

        public static void Fire(ContainerModule container, Item item)
        {
            IControlCommand.EnqueueLocal(new CmdContainerDestroyEntry
            {
                ContainerId = container.Entity.Uid,
                ItemId = item.Uid
            });
        }

        public override void ExecuteMaster(Player player)
        {
            RC rc;
            try
            {
                var item = g.World.GetItem(ItemId);
                var entity = g.World.GetEntity(ContainerId);
                var cm = entity != null ? entity.GetModule<ContainerModule>() : null;

                // The item must be stored in this very container entity and the sender must be the
                // container's current user; otherwise the result is INVALID_TARGET.
                if (item == null || cm == null || item.Object.Storage != entity || cm.CurrentUser != player)
                {
                    rc = RC.INVALID_TARGET;
                    goto EXIT;
                }

                // A storage match without a slot index means the container content and the item's
                // storage disagree; this is logged and answered as INTERNAL_ERROR instead of
                // deleting the item.
                int slotIndex = cm.Content.IndexOf(item);

                if (slotIndex == -1)
                {
                    Debug.LogError("item not in its container");
                    rc = RC.INTERNAL_ERROR;
                    goto EXIT;
                }

                // Removal goes through the item's world object; the slot index serves only the
                // consistency check.
                item.Object.RemoveFromWorld();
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

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            ContainerId = packet.ReadYuid();
            ItemId = packet.ReadYuid();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteYuid(ContainerId);
            packet.WriteYuid(ItemId);
        }
    }
}
