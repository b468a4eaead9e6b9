/*
 * A player command that moves items from a workstation's stash into the player's inventory: either
 * one identified item or, when the item id is Yuid.Empty, the whole stash. Fire and FireClaimAll
 * enqueue it locally. ExecuteMaster resolves the workstation, runs ClaimOne or ClaimAll, and
 * always sends a Response carrying an RC code. Read and Write serialize the two ids in the same
 * order, which the two sides rely on.
 */
using System;
using ylands.gui;
using UdpKit;
using UnityEngine;

namespace ylands
{
    internal class CmdWorkstationClaimStashItem : ControlCommandBase<CmdWorkstationClaimStashItem>
    {
        public CmdWorkstationClaimStashItem() { }

        public Yuid WorkstationModule { get; private set; }
        public Yuid Item { get; private set; }

        public enum RC
        {
            OK, NOT_ENOUGH_INVENTORY_SPACE, BAD_WORKSTATION_STATE, INTERNAL_ERROR,
        }
        public class Response : CommandResponseBase<Response, CmdWorkstationClaimStashItem, RC>
        {
        }

        public static void Fire(WorkstationModule workstation, Item item)
        {
            IControlCommand.EnqueueLocal(new CmdWorkstationClaimStashItem()
            {
                WorkstationModule = workstation.Uid,
                Item = item.Uid,
            });
        }

        public static void FireClaimAll(WorkstationModule workstation)
        {
            IControlCommand.EnqueueLocal(new CmdWorkstationClaimStashItem()
            {
                WorkstationModule = workstation.Uid,
                Item = Yuid.Empty,
            });
        }

        private static bool ClaimItemAtIndexUnchecked(Player player, WorkstationModule workstation, int index)
        {
            var item = workstation.Stash[index];
            // Space is checked before anything is removed, so a failed claim leaves both the stash
            // and the inventory unchanged.
            if (!player.Inventory.HasSpaceFor(item.Prototype, item.Count, false)) return false;
            workstation.RemoveStashItemUnchecked(index);
            WuWorkstationStashItemRemoved.Fire(workstation, item);
            item.Object._storage = null;  // GoItemUnassign will get called when _state changes
            player.AddItem(item, InventoryChangeCause.LOOT_MANUAL, false);
            return true;
        }

        private RC ClaimOne(Player player, WorkstationModule workstation, Item item)
        {
            int index = workstation.Stash.IndexOf(item);
            // The item is not in this workstation's stash.
            if (index < 0)
                return RC.BAD_WORKSTATION_STATE;
            return ClaimItemAtIndexUnchecked(player, workstation, index) ? RC.OK : RC.NOT_ENOUGH_INVENTORY_SPACE;
        }
        private RC ClaimAll(Player player, WorkstationModule workstation)
        {
            var result = RC.OK;
            // The index advances only on failure, because a successful claim removes the entry and
            // shifts the next one into slot i. Example: stash [A, B, C] where only B does not fit.
            // A is claimed at 0, B fails at 0 so i becomes 1, C is claimed at 1, leaving [B] and
            // returning NOT_ENOUGH_INVENTORY_SPACE.
            for (int i=0;i<workstation.Stash.Count;)
            {
                if (!ClaimItemAtIndexUnchecked(player, workstation, i))
                {
                    result = RC.NOT_ENOUGH_INVENTORY_SPACE;
                    ++i;
                }
            }
            return result;
        }

        public override void ExecuteMaster(Player player)
        {
            RC rc;
            try
            {
                // The dictionary indexer throws for an unknown workstation id, and the catch below
                // turns that into INTERNAL_ERROR.
                WorkstationModule workstation = g.World._workstationSimulation.InWorldModules[WorkstationModule];
                if (Item.IsEmpty)
                    rc = ClaimAll(player, workstation);
                else
                    rc = ClaimOne(player, workstation, g.World.GetItem(Item));
            }
            catch (Exception ex)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, ex));
                rc = RC.INTERNAL_ERROR;
            }
            Response.Fire(this, rc);
        }

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            WorkstationModule = packet.ReadYuid();
            Item = packet.ReadYuid();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteYuid(WorkstationModule);
            packet.WriteYuid(Item);
        }
    }
}
