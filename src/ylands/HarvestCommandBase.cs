/*
 * Turns units of an inventory item into other items on the master. Fire records an item reference
 * and a unit count and queues the command locally, and both travel after the base fields.
 * ExecuteMaster resolves the item in the player's world, asks the subclass for the yields of one
 * unit, converts units one at a time, and reports through the subclass's FireResponse.
 * CmdBreakdownItem yields the prototype's source elements.
 */
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UnityEngine;

namespace ylands
{
    public class CmdBreakdownItem : HarvestCommandBase<CmdBreakdownItem>
    {
        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportBreakdownItem_PreExecute(this);
        }

        /// <summary>
        /// Every unit yields the same list, taken from the item's prototype.
        /// </summary>
        protected override IEnumerable<ItemCountPair> GetResultingItems(Item item)
        {
            return item.Prototype.EntityPrototype.SourceElements;
        }

        protected override void FireResponse(RC_HarvestItem rc)
        {
            Response.Fire(this, rc);
        }

        public sealed class Response : CommandResponseBase<Response, CmdBreakdownItem, RC_HarvestItem> { }
    }

    public abstract class HarvestCommandBase<T> : ControlCommandBase<T>
        where T : HarvestCommandBase<T>, new()
    {
        public YItemReference ItemRef { get; private set; }
        public int Count;

        protected abstract void FireResponse(RC_HarvestItem rc);
        protected abstract IEnumerable<ItemCountPair> GetResultingItems(Item item);
        
        public static void Fire(Item item, int count)
        {
            T cmd = new T();
            cmd.ItemRef = new YItemReference(item);
            cmd.Count = count;
            EnqueueLocal(cmd);
        }

        public override void Read(UdpKit.UdpPacket packet)
        {
            base.Read(packet);

            ItemRef = packet.ReadItemReference();
            Count = packet.ReadInt();
        }

        public override void Write(UdpKit.UdpPacket packet)
        {
            base.Write(packet);

            packet.WriteItemReference(ItemRef);
            packet.WriteInt(Count);
        }

        public override void ExecuteMaster(Player player)
        {
            RC_HarvestItem result;
            try
            {
                var item = ItemRef.GetYItem(player.World);
                if (item == null)
                {
                    result = RC_HarvestItem.CANT_HARVEST;
                }
                else
                {
                    // An item that no longer resolves, or one that yields nothing, gives
                    // CANT_HARVEST.
                    var yields = GetResultingItems(item);
                    if (yields.Count() == 0)
                    {
                        result = RC_HarvestItem.CANT_HARVEST;
                    }
                    else
                    {
                        result = RC_HarvestItem.OK;

                        // Example: Count 3 on a finite item holding 2. Units one and two are
                        // converted, the second with destroy 1 since it is the last, and then the
                        // loop stops with OK. A Count of 0 or less converts nothing and still
                        // reports OK.
                        for (int i = 0; i < Count; ++i)
                        {
                            if (!item.InfiniteUse && item.Count <= 0)
                                break;

                            var destroy = (!item.InfiniteUse && item.Count == 1) ? 1 : 0;

                            // Units converted before space runs out stay converted, but the result
                            // for the whole command becomes NOT_ENOUGH_INVENTORY_SPACE.
                            if (player.Inventory.HasSpaceFor(yields, destroy))
                            {
                                item.Count -= 1;

                                foreach (var yield in yields)
                                {
                                    player.AddItem(yield.Item, yield.Count, InventoryChangeCause.CRAFT, false);
                                }
                            }
                            else
                            {
                                result = RC_HarvestItem.NOT_ENOUGH_INVENTORY_SPACE;
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e));
                result = RC_HarvestItem.INTERNAL_ERROR;
            }
            
            FireResponse(result);
        }
    }
}
