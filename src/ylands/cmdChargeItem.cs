/*
 * Lets a player top up one rechargeable item from a full charger pack in inventory. Fire queues
 * the command locally with the item's uid. On the master, ExecuteMaster checks the item, picks the
 * charger whose capacity is closest to the missing charge and fires WuChargeItem. It always
 * replies with a result code, and any exception turns into INTERNAL_ERROR.
 */
using System.Linq;
using Bolt;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public class CmdChargeItem : ControlCommandBase<CmdChargeItem>
    {
        public Yuid Item;

        public static void Fire(Item item)
        {
            var cmd = new CmdChargeItem { Item = item.Uid };
            IControlCommand.EnqueueLocal(cmd);
        }

        /// <summary>
        /// An item is chargeable exactly when its prototype carries a RechargeableFacet.
        /// </summary>
        public static bool IsChargeableItem(Item item)
        {
            return item.Prototype.EntityPrototype.GetFacet<RechargeableFacet>() != null;
        }

        public enum RC
        {
            OK,
            INVALID_TARGET,
            INTERNAL_ERROR
        }

        public sealed class Response : CommandResponseBase<Response, CmdChargeItem, RC>
        {
        }

        public override void ExecuteMaster(Player player)
        {
            RC rc;
            try
            {
                rc = ChargeItem(player);
            }
            catch (System.Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
                rc = RC.INTERNAL_ERROR;
            }

            Response.Fire(this, rc);
        }

        private RC ChargeItem(Player player)
        {
            Item targetEntity = player.World.GetItem(Item);
            if (targetEntity == null || !IsChargeableItem(targetEntity))
            {
                return RC.INVALID_TARGET;
            }

            RechargeableModule chargeable = targetEntity.Entity.GetModule<RechargeableModule>();
            // Exact float equality: an item already at MaxCharge is rejected as an invalid target.
            if (chargeable.CurrentCharge == chargeable.Facet.MaxCharge)
            {
                return RC.INVALID_TARGET;
            }

            // The candidates are full chargers, ordered by rising capacity.
            var possibleChargers = player.Inventory.AllChargersFromInventory
                                                    .Where(x => x.IsFull)
                                                    .OrderBy(x => x.Capacity).ToList();
            if (possibleChargers.Count == 0)
            {
                // Having no charger is reported as INTERNAL_ERROR, not as INVALID_TARGET.
                return RC.INTERNAL_ERROR;
            }

            RechargerModule bestCharger = possibleChargers.FirstOrDefault();
            float bestChargerDifference = int.MaxValue;

            // Picks the charger whose capacity is closest to the missing charge, after both
            // charges are truncated to integers. With MaxCharge 100 and current 30.6, 70 is
            // missing; capacities 50 and 80 give differences 20 and 10, so 80 wins. Because of the
            // strict <, a tie keeps the earlier, smaller charger.
            for (int i = 0; i < possibleChargers.Count(); i++)
            {
                float currentDifference = Mathf.Abs((int)chargeable.Facet.MaxCharge - (int)chargeable.CurrentCharge - possibleChargers[i].Capacity);

                if (currentDifference < bestChargerDifference)
                {
                    bestCharger = possibleChargers[i];
                    bestChargerDifference = currentDifference;
                }
            }

            if (bestCharger != null)
            {
                WuChargeItem.Fire(chargeable, bestCharger);
                return RC.OK;
            }
            else
            {
                WuChargeItem.Fire(chargeable, possibleChargers.Last());
                return RC.OK;
            }
        }

        /// <summary>
        /// Reads the item uid after the base fields, in the same order Write uses.
        /// </summary>
        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            Item = packet.ReadYuid();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteYuid(Item);
        }
    }
}
