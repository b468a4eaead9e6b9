/*
 * Records a world update that spends one charger pack on one item. Fire dispatches it and applies
 * it on the master, and clients apply the same change in UpdateClientState. Apply adds the pack's
 * capacity to the item, capped at MaxCharge, then raises "Depleted" on the pack's entity.
 */
using Bolt;
using UnityEngine;

namespace ylands
{
    public class WuChargeItem : EntityScopedWorldUpdateBase
    { 
        private Yuid Charger;
        private Yuid Item;
        
        public static void Fire(RechargeableModule item, RechargerModule charger)
        {
            var wu = new WuChargeItem {Item = item.Entity.Uid, Charger = charger.Entity.Uid};
            WorldUpdate.Dispatch(wu);
            wu.Apply();
        }
        
        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            base.DoSerialize(s);
            s.Write(Charger);
            s.Write(Item);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            Charger = new Yuid(d.ReadUInt());
            Item = new Yuid(d.ReadUInt());
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            Apply();
            return base.UpdateClientState(state);
        }

        public void Apply()
        {
            var item = g.World.GetEntity(Item)?.GetModule<RechargeableModule>();
            var charger = g.World.GetEntity(Charger)?.GetModule<RechargerModule>();
            // If either entity or module is missing, nothing changes.
            if (charger != null && item != null)
            {
                // With charge 30, capacity 80 and MaxCharge 100, the charge becomes min(110, 100)
                // = 100.
                item.SetCharge(Mathf.Min(item.CurrentCharge + charger.Capacity, item.Facet.MaxCharge));
                charger.Entity.HandleEvent("Depleted", charger);
            }
        }
    }
}
