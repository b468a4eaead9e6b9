/*
 * Moves all or part of an item stack into a container slot. Fire runs on the client and either
 * queues the command at once or first asks the player for a count through the item count panel.
 * The master validates the sender, item and slot in ExecuteMaster and applies the move as world
 * updates such as slot changes and inventory removals or additions. Every path, including
 * exceptions, ends at the EXIT label, which fires the response with the result code.
 */
using System;
using ExitGames.Client.Photon;
using UdpKit;
using UnityEngine;

namespace ylands
{
    internal class CmdContainerDeposit : ControlCommandBase<CmdContainerDeposit>
    {
        public enum RC
        {
            INTERNAL_ERROR = -1,

            OK = 0,
            INVALID_TARGET = 1,
            NOT_ENOUGH_INVENTORY_SPACE = 2
        }

        public Yuid ContainerId { get; private set; }
        public YItemReference ItemRef { get; private set; }
        public int SlotIndex { get; private set; }
        public int StackCount { get; private set; }

        private class Response : CommandResponseBase<Response, CmdContainerDeposit, RC> {}

        public CmdContainerDeposit() : base() { }

        public static void Fire(ContainerModule container, Item item, int slotIndex)
        {
            var itemRef = new YItemReference(item);

            var currentItemInSlot = container.Content[slotIndex];

            // When the target slot already holds a different prototype and the flag is not set,
            // the whole stack is queued without a prompt; otherwise the count panel opens, and the
            // command is sent only if the chosen count y is above zero.
            if(currentItemInSlot != null && currentItemInSlot.Prototype != item.Prototype && !itemRef.zentaVioCatalogEntry)
            {
                // It's highly unlikely the user still intended to put the item in the slot once the slot has been changed.

                IControlCommand.EnqueueLocal(new CmdContainerDeposit
                {
                    ContainerId = container.Entity.Uid,
                    ItemRef = itemRef,
                    SlotIndex = slotIndex,
                    StackCount = item.Count
                });
            }
            else
            {
                int maxCount;
                // With zentaVioCatalogEntry set, the panel caps the count at 1; otherwise the
                // player may choose up to the full stack.
                if (itemRef.zentaVioCatalogEntry)
                {
                    maxCount = 1;
                }
                else
                {
                    maxCount = item.Count;
                }
                gui.g.YCanvasGUI.ItemCountPanel.Init(1, item.Count, maxCount, item, (x, y) =>
                {
                    if(y > 0)
                    {
                        IControlCommand.EnqueueLocal(new CmdContainerDeposit
                        {
                            ContainerId = container.Entity.Uid,
                            ItemRef = itemRef,
                            SlotIndex = slotIndex,
                            StackCount = y
                        });
                    }
                }, false, maxCount, true);
            }   
        }

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            ContainerId = packet.ReadYuid();
            ItemRef = packet.ReadItemReference();
            SlotIndex = packet.ReadInt();
            // StackCount travels as a 16-bit short, so values outside the short range do not
            // survive the round trip.
            StackCount = packet.ReadShort();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);

            packet.WriteYuid(ContainerId);
            packet.WriteItemReference(ItemRef);
            packet.WriteInt(SlotIndex);
            packet.WriteShort((short)StackCount);
        }

        public override void ExecuteMaster(Player player)
        {
            RC rc;
            try
            {
                var item = ItemRef.GetYItem(g.World);
                var entity = g.World.GetEntity(ContainerId);
                var cm = entity != null ? entity.GetModule<ContainerModule>() : null;

                // Checks run in this order: access for the flagged case; target validity,
                // including that the sender is the container's current user; that the item sits in
                // the sender's storage unless it is InfiniteUse; and that the count is positive
                // and, for unflagged items, no larger than the stack.
                if (item != null && ItemRef.zentaVioCatalogEntry && !CatalogAccess.HasAccessTo(player, item.Entity))
                {
                    rc = RC.INTERNAL_ERROR;
                }
                else if (item == null || cm == null || SlotIndex >= cm.Content.Capacity || cm.CurrentUser != player)
                {
                    rc = RC.INVALID_TARGET;
                }
                else if (!item.InfiniteUse && item.Object.Storage != player)
                {
                    rc = RC.INTERNAL_ERROR;
                }
                else if (StackCount <= 0 || (!ItemRef.zentaVioCatalogEntry && StackCount > item.Count))
                {
                    rc = RC.INTERNAL_ERROR;
                }
                else
                {
                    var slotItem = cm.Content[SlotIndex];

                    // Same prototype: the counts merge up to MaxStackCount. For example, with a
                    // max of 10, a slot holding 7 and StackCount 5, free is 3 and addCount is 3,
                    // so the slot becomes 10, the source keeps 2, and the result is still OK. In
                    // the flagged case the source count is unchanged and any amount above the max
                    // is not added.
                    if (slotItem != null && slotItem.Prototype == item.Prototype)
                    {
                        if (ItemRef.zentaVioCatalogEntry)
                        {
                            slotItem.Count = Mathf.Min(StackCount + slotItem.Count, slotItem.Prototype.MaxStackCount);
                        }
                        else
                        {
                            int free = Mathf.Max(0, item.Prototype.MaxStackCount - slotItem.Count);
                            int addCount = Math.Min(free, StackCount);

                            slotItem.Count += addCount;
                            item.Count -= addCount;
                        }
                    }
                    else if (ItemRef.zentaVioCatalogEntry)
                    {
                        // A new instance is placed in the slot; an empty inventory slot is needed
                        // only when the slot is occupied, because the displaced item moves into
                        // it.
                        int inventorySlot = player.Inventory.FirstEmptySlot;

                        if (slotItem != null && inventorySlot < 0)
                        {
                            rc = RC.NOT_ENOUGH_INVENTORY_SPACE;
                            goto EXIT;
                        }

                        item = ItemUtils.CreateCatalogItemInstance(item);
                        item.Count = StackCount;
                        item.Object.AddToWorld(entity.World, entity);

                        WuContainerSlotChange.Fire(cm, SlotIndex, item);

                        if (slotItem != null)
                            WuInventoryAdd.Fire(player, slotItem, inventorySlot, InventoryChangeCause.CONTAINER_INTERACTION);
                    }
                    else
                    {
                        int inventorySlot = player.Inventory.IndexOf(item);

                        if (inventorySlot < 0)
                        {
                            rc = RC.INTERNAL_ERROR;
                            goto EXIT;
                        }

                        // Whole stack: it leaves the inventory and fills the slot, and any
                        // displaced slot item takes over the freed inventory index, giving a swap.
                        if (item.Count == StackCount)
                        {
                            WuInventoryRemove.Fire(player, inventorySlot, InventoryChangeCause.CONTAINER_INTERACTION);
                            WuContainerSlotChange.Fire(cm, SlotIndex, item);

                            if (slotItem != null)
                                WuInventoryAdd.Fire(player, slotItem, inventorySlot, InventoryChangeCause.CONTAINER_INTERACTION);
                        }
                        else if (slotItem != null)
                        {
                            // A partial stack cannot swap with an occupied slot, since the
                            // remainder still holds the inventory index.
                            rc = RC.NOT_ENOUGH_INVENTORY_SPACE;
                            goto EXIT;
                        }
                        else
                        {
                            // Partial stack into an empty slot: a new entity of the same prototype
                            // and variant is made with StackCount, the source is reduced by that
                            // amount, and the new entity goes into the slot.
                            var prototype = item.Entity.Prototype;
                            var variant = EntityUtility.GetVariantDescriptor(item.Entity);
                            var newEntity = EntityUtility.CreateVariant(prototype, variant, Vector3.zero, Quaternion.identity).GetModule<Item>();
                            newEntity._count = StackCount;
                            item.SetCount(item.Count - StackCount, ItemCountChangeCause.ContainerManagement);
                            newEntity.Entity.AddToWorld(item.World, null);

                            WuContainerSlotChange.Fire(cm, SlotIndex, newEntity);
                        }
                    }

                    rc = RC.OK;
                }
            }

#pragma warning disable 168
            catch (Exception e)
#pragma warning restore 168
            {
                // Exceptions are reported with the command's details and answered as
                // INTERNAL_ERROR.
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
                rc = RC.INTERNAL_ERROR;
            }

        EXIT:
            Response.Fire(this, rc);
        }
    }
}
