/*
 * Records a world update that recharges everything a station reached. It holds the station uid and
 * the target uids. On the master, Fire dispatches and applies it at once: each target found is set
 * to full and gets a "Recharged" event, then the station shows its impulse, discharges and
 * restarts its cooldown. On clients, UpdateClientState only runs the station effects and leaves
 * item charges untouched.
 */
using System.Collections.Generic;

namespace ylands
{
    public class WuChargeEverythingInRange : EntityScopedWorldUpdateBase
    {
        private Yuid Charger;
        private List<Yuid> Rechargeables;
        
        public static void Fire(RechargerEnergyModule charger, List<Yuid> chargables)
        {
            var wu = new WuChargeEverythingInRange {Charger = charger.Entity.Uid, Rechargeables= chargables  };
            WorldUpdate.Dispatch(wu);
            wu.Apply();
        }
        
        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            base.DoSerialize(s);
            s.Write(Charger);
            // Writes a count followed by each uid; DoDeserialize reads them back in the same
            // order.
            s.Write(Rechargeables.Count);
            for (int i = 0; i < Rechargeables.Count; i++)
                s.Write(Rechargeables[i]);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            Charger = new Yuid(d.ReadUInt());
            int count = d.ReadInt();
            Rechargeables = new List<Yuid>(count);
            for (int i = 0; i < count; i++)
                Rechargeables.Add(new Yuid(d.ReadUInt()));
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            var charger = g.World.GetEntity(Charger)?.GetModule<RechargerEnergyModule>();
            if (charger != null)
            {
                charger.ShowImpuls();
                charger.HandleDischarge();
                // HandleDischarge has just cleared IsReadyToUse, so this starts a new cooldown.
                charger.RestartTimer();
            }
            return base.UpdateClientState(state);
        }

        public void Apply()
        {
            var charger = g.World.GetEntity(Charger).GetModule<RechargerEnergyModule>();
            if (charger != null)
            {
                for(int i = 0; i < Rechargeables.Count; i ++)
                {
                    RechargeableModule item = g.World.GetEntity(Rechargeables[i]).GetModule<RechargeableModule>();
                    if (item != null)
                    {
                        item.RechargeToMax();
                        // The charger module travels as the event data.
                        item.Entity.HandleEvent("Recharged", charger);
                    }
                }            
                charger.ShowImpuls();
                charger.HandleDischarge();
                charger.RestartTimer();
            }
        }
    }
}
