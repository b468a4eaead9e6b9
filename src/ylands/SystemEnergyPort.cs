/*
 * World updates that connect two energy ports or sever one port's connection. Fire applies the
 * change locally, then dispatches a copy that identifies ports by EnergyPortId. A receiver
 * resolves the ids against g.World, applies the same change and logs an error if a port cannot be
 * resolved.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands {
    public class WuEnergyConnectPorts : WorldUpdate {
        public EnergyPortId Port1;
        public EnergyPortId Port2;

        public WuEnergyConnectPorts() {}

        /// <summary>
        /// The local change comes before the dispatch; the dispatched copy holds only the port ids.
        /// </summary>
        public static void Fire(EnergyNetworkPort port1, EnergyNetworkPort port2) {
            Apply(port1, port2);
            Dispatch(new WuEnergyConnectPorts{
                Port1 = new EnergyPortId(port1),
                Port2 = new EnergyPortId(port2),
            });
        }

        public static void Apply(EnergyNetworkPort port1, EnergyNetworkPort port2) {
            // Each connection made here uses a new Enc_Trivial.
            EnergyNetwork.Connect(port1, port2, new Enc_Trivial());
        }

        public override bool UpdateClientState(ClientGameState state) {
            var port1 = Port1.Resolve(g.World);
            var port2 = Port2.Resolve(g.World);
            if (port1 != null && port2 != null) {
                Apply(port1, port2);
            } else {
                Debug.LogError("Invalid in/out port create");
            }
            // Returns false whether or not the ports resolved.
            return false;
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            // The read order must match the write order in DoSerialize.
            Port1 = EnergyUtility.ReadPortId(d);
            Port2 = EnergyUtility.ReadPortId(d);
        }

        protected override void DoSerialize(BinarySerializer s) {
            EnergyUtility.Write(s, Port1);
            EnergyUtility.Write(s, Port2);
        }
    }

    class WuEnergySeverConnection : WorldUpdate {
        public EnergyPortId Port;

        public WuEnergySeverConnection() {}

        public static void Fire(EnergyNetworkPort port) {
            Apply(port);
            Dispatch(new WuEnergySeverConnection{
                Port = new EnergyPortId(port),
            });
        }
        public static void Apply(EnergyNetworkPort port) {
            // Calls SeverPortConnection with its flag set to true.
            EnergyNetwork.SeverPortConnection(port, true);
        }

        public override bool UpdateClientState(ClientGameState state) {
            var port = Port.Resolve(g.World);
            if (port != null) {
                Apply(port);
            } else {
                Debug.LogError("Invalid connection to sever");
            }
            return false;
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            Port = EnergyUtility.ReadPortId(d);
        }

        protected override void DoSerialize(BinarySerializer s) {
            EnergyUtility.Write(s, Port);
        }
    }
}
