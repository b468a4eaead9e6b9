/*
 * Broadcasts whether a charging station is ready. On the master, Fire dispatches the update and
 * calls SetReadyToUse, which goes through the entity's event handling. Clients call HandleCharged
 * or HandleDischarge directly. The update is serialized as the station uid followed by the flag.
 */
using Bolt;
using UnityEngine;

namespace ylands
{
    public class WuRechargerReadyToUse : EntityScopedWorldUpdateBase
    {
        public Yuid EnergyRecharger;
        public bool ReadyToUse;

        public static void Fire(RechargerEnergyModule energyRecharger, bool readyToUse)
        {
            WorldUpdate.Dispatch(new WuRechargerReadyToUse { EnergyRecharger = energyRecharger.Entity.Uid, ReadyToUse = readyToUse });
            Apply(energyRecharger, readyToUse);
        }

        public static void Apply(RechargerEnergyModule eneryRecharger, bool ready)
        {
            eneryRecharger.SetReadyToUse(ready);
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            base.DoSerialize(s);
            s.Write(EnergyRecharger);
            s.Write(ReadyToUse);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            EnergyRecharger = new Yuid(d.ReadUInt());
            ReadyToUse = d.ReadBool();
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            Entity entity = g.World.GetEntity(EnergyRecharger);
            // On a client, an unknown entity or an entity without the module is ignored.
            if (entity != null)
            {
                RechargerEnergyModule energyRecharger = entity.GetModule<RechargerEnergyModule>();
                if (energyRecharger != null)
                {
                    if (ReadyToUse)
                    {
                        energyRecharger.HandleCharged();
                    }
                    else
                    {
                        energyRecharger.HandleDischarge();
                    }
                }
            }

            return base.UpdateClientState(state);
        }
    }
}
