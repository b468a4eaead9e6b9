/*
 * Performs the use of a charging station, which the station offers through SelectAction while it
 * is ready. Execution overlaps a sphere at the charger's center and range. It collects the uids of
 * rechargeable entities it hits and of rechargeable items in the inventories of players it hits,
 * then sends them all in one WuChargeEverythingInRange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using g = ylands.g;

namespace ylands
{
    public class RechargeAction : SingletonEntityActionBase<RechargeAction>
    {
        public override ActionTargetFlags AllowedTargets => ActionTargetFlags.ENTITY;

        public override int CanPerform(Player player, ActionTarget target)
        {
            return 0;
        }

        public override void ChangeWorldState(ActionExecution ae)
        {
            RechargerEnergyModule charger = ae.Target.Entity.GetModule<RechargerEnergyModule>();

            // Only the units and static interactive layers are tested. The hit count is capped at
            // the 64-slot buffer, and hits beyond that are dropped.
            int hits = Physics.OverlapSphereNonAlloc(charger.Center, charger.Range, _overlapHits, (1 << g.Constant.LayerUnits) | (1 << g.Constant.LayerStaticInteractive));

            List<Yuid> chargables = new List<Yuid>();
            if (hits > 0)
            {
                for (int i = 0; i < hits; i++)
                {
                    CEntityScript ent = _overlapHits[i].gameObject.GetComponentInParent<CEntityScript>();
                    if (ent != null)
                    {                    
                        RechargeableModule chargable = ent.Entity.GetModule<RechargeableModule>();

                        // A player entity has no RechargeableModule of its own, so its inventory
                        // items are scanned instead.
                        if (chargable != null) chargables.Add(chargable.Entity.Uid);
                        else if (ent.Entity is Player)
                        {
                            var player = (Player)ent.Entity;
                            foreach(var item in player.Inventory.AllItems)
                            {
                                if (item.Entity != null)
                                {
                                    var module = item.Entity.GetModule<RechargeableModule>();
                                    if(module != null)
                                    {
                                        chargables.Add(module.Entity.Uid);
                                    }
                                }
                            }
                        }
                    }
                }
                // Fired whenever at least one collider was hit, even if the list stays empty. With
                // no hits at all the charger is neither discharged nor restarted.
                WuChargeEverythingInRange.Fire(charger, chargables);
            }
        }

        /// <summary>
        /// Static, so all executions share this one buffer.
        /// </summary>
        private static Collider[] _overlapHits = new Collider[64];
    }
}
