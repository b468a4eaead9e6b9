/*
 * Captures energy connections as pairs of entity uid and port index so that subclasses can connect
 * or sever them later. One constructor records a single connection between two given ports. The
 * other scans every entity in a set of editor objects and records each connection touching them
 * exactly once. ConnectEnergyPorts and DisconnectEnergyPorts look the entities up again by uid
 * before acting on the stored ports.
 */
using System.Collections.Generic;
using System.Linq;

namespace ylands.scripts.history
{
    public abstract class CreateDeleteEnergyConnectionsBaseAtomic : HistoryAtomic
    {
        /// <summary>
        /// Entries hold uids and port indices instead of port objects, so they still resolve after
        /// the entities are destroyed and recreated with the same uids.
        /// </summary>
        private List<EnergyConnection> m_EnergyConnections;

        public CreateDeleteEnergyConnectionsBaseAtomic(EnergyNetworkPort port1, EnergyNetworkPort port2)
        {
            m_EnergyConnections = new List<EnergyConnection>();

            m_EnergyConnections.Add(new EnergyConnection
            {
                entityId1 = port1.Node.Entity.Uid,
                portId1 = (byte)port1.MyIndex,
                entityId2 = port2.Node.Entity.Uid,
                portId2 = (byte)port2.MyIndex,
            });
        }

        public CreateDeleteEnergyConnectionsBaseAtomic(List<IEditorObject> editorObjects)
        {
            // The first pass collects the uid of every entity in the set, so the second pass can
            // tell connections inside the set from connections leading out of it.
            HashSet<Yuid> entitiesHash = new HashSet<Yuid>();
            foreach (var editorObject in editorObjects)
            {
                Entity entity = editorObject as Entity;
                if (entity == null)
                    continue;

                entitiesHash.Add(entity.Uid);
            }

            m_EnergyConnections = new List<EnergyConnection>();

            foreach (var editorObject in editorObjects)
            {
                Entity entity = editorObject as Entity;
                if (entity == null)
                    continue;

                EnergyNetworkNode node = entity.GetModule<EnergyNetworkNode>();
                
                if (node != null)
                {
                    // These are the ports where this entity sits on side 1 of the connection.
                    IEnumerable<EnergyNetworkPort> wherePorts = node.Ports
                        .Where(x => x.IsConnected && x.Connection.Port1 == x);

                    foreach (EnergyNetworkPort port in wherePorts)
                    {
                        // A connection between two entities that are both in the set is seen from
                        // each end, so it is kept only at the entity with the smaller uid value.
                        // Example: 5 (port 1) is linked to 9 (port 2). At 5, the check 5 >= 9 is
                        // false, so the connection is recorded. At 9, the second loop checks 9 >=
                        // 5, finds it true and skips it. Connections to entities outside the set
                        // are always recorded.
                        if (entitiesHash.Contains(port.Connection.Port2.Node.Owner.Uid) && entity.Uid.Value >= port.Connection.Port2.Node.Owner.Uid.Value)
                            continue;

                        m_EnergyConnections.Add(new EnergyConnection
                        {
                            entityId1 = entity.Uid,
                            portId1 = (byte) port.MyIndex,
                            entityId2 = port.Connection.Port2.Node.Owner.Uid,
                            portId2 = (byte) port.Connection.Port2.MyIndex,
                        });
                    }

                    wherePorts = node.Ports
                        .Where(x => x.IsConnected && x.Connection.Port2 == x);

                    foreach (EnergyNetworkPort port in wherePorts)
                    {
                        if (entitiesHash.Contains(port.Connection.Port1.Node.Owner.Uid) && entity.Uid.Value >= port.Connection.Port1.Node.Owner.Uid.Value)
                            continue;

                        // The entity fields are filled in swapped order so that the entry still
                        // names the connection's port 1 first. DisconnectEnergyPorts relies on
                        // this because it uses that side.
                        m_EnergyConnections.Add(new EnergyConnection
                        {
                            entityId2 = entity.Uid,
                            portId2 = (byte)port.MyIndex,
                            entityId1 = port.Connection.Port1.Node.Owner.Uid,
                            portId1 = (byte)port.Connection.Port1.MyIndex,
                        });
                    }
                }
            }
        }

        protected void ConnectEnergyPorts()
        {
            foreach (EnergyConnection energyConnection in m_EnergyConnections)
            {
                Entity entity1 = ylands.g.World.GetEntity(energyConnection.entityId1);
                // The port is found by its index on the entity's energy node, so the entity and
                // its node must exist when this runs.
                EnergyNetworkPort port1 = entity1.GetModule<EnergyNetworkNode>().Ports[(int) energyConnection.portId1];

                Entity entity2 = ylands.g.World.GetEntity(energyConnection.entityId2);
                EnergyNetworkPort port2 = entity2.GetModule<EnergyNetworkNode>().Ports[(int)energyConnection.portId2];
                
                // Each stored pair is connected with a new Enc_Trivial instance.
                EnergyNetwork.Connect(port1, port2, new Enc_Trivial());
            }
        }

        protected void DisconnectEnergyPorts()
        {
            foreach (EnergyConnection energyConnection in m_EnergyConnections)
            {
                Entity entity1 = ylands.g.World.GetEntity(energyConnection.entityId1);
                EnergyNetworkPort port1 = entity1.GetModule<EnergyNetworkNode>().Ports[(int)energyConnection.portId1];

                // Only port 1 is passed to SeverPortConnection; the second entity and port index
                // are not used when disconnecting.
                EnergyNetwork.SeverPortConnection(port1, false);
            }
        }
    }
}
