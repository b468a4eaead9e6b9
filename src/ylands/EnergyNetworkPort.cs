/*
 * Defines the ports through which nodes link. A port's Flags hold a type part and a function part,
 * and Function reads as input, output or none; both function bits together are invalid.
 * EnergyPortId names a port by its entity uid and port index, so the port can travel in network
 * packets and world update records and be looked up again. The write and read helpers keep the
 * same field order.
 */
using System.Collections.Generic;
using UdpKit;

namespace ylands
{
    public abstract class EnergyNetworkNodePortBase
    {
        public EnergyNetworkNode Owner;
        public int   MyIndex;
        public float Power;

        public EnergyNetworkConnection Connection;

        public bool IsConnected => (this.Connection != null);

        public UnityEngine.Transform Transform;
    }

    public struct EnergyPortId
    {
        public EnergyPortId(EnergyNetworkPort port)
        {
            EntityId    = port.Node.Entity.Uid;
            PortIndex   = port.MyIndex;
        }
            
        /// <summary>
        /// Returns null when the entity is gone, has no energy node module, or the index is out of
        /// range.
        /// </summary>
        public EnergyNetworkPort Resolve(WorldData data)
        {
            var entity = data.GetEntity(EntityId);
            var node = entity?.GetModule<EnergyNetworkNode>();
            var ports = node?.Ports;
            if (ports == null || PortIndex < 0 || PortIndex >= ports.Length) return null;
            return ports[PortIndex];
        }

        public Yuid EntityId;
        public int PortIndex;
    }

    public static partial class EnergyUtility
    {
        public static void WritePortId(this UdpPacket s, EnergyPortId portId)
        {
            s.WriteYuid(portId.EntityId);
            s.WriteInt(portId.PortIndex);
        }
            
        public static EnergyPortId ReadPortId(this UdpPacket d)
        {
            var portId       = new EnergyPortId();
            portId.EntityId  = d.ReadYuid();
            portId.PortIndex = d.ReadInt();
            return portId;
        }

        /// <summary>
        /// The same layout in a world update record: the entity uid, then the port index.
        /// </summary>
        public static void Write(ylands.persistence.BinarySerializer s, EnergyPortId portId)
        {
            s.Write(portId.EntityId);
            s.Write(portId.PortIndex);
        }

        /// <summary>
        /// Reads the uid as a raw uint, matching the order Write uses.
        /// </summary>
        public static EnergyPortId ReadPortId(ylands.persistence.BinaryDeserializer d)
        {
            var portId       = new EnergyPortId();
            portId.EntityId  = new Yuid(d.ReadUInt());
            portId.PortIndex = d.ReadInt();
            return portId;
        }
    }
    
    public class EnergyNetworkPort 
    {
        public EnergyNetworkNode Node;
        public int   MyIndex;
        public float Power;

        public EnergyNetworkConnection Connection;

        public bool IsConnected => (this.Connection != null);

        public UnityEngine.Transform Transform;
        public PortAngleConstraint Constraint;
        public EnergyNetworkPortFlags Flags;

        /// <summary>
        /// Adds every port of the node that shares this port's transform, this port included;
        /// before transforms are bound, all ports with a null Transform match each other.
        /// </summary>
        public void CollectAliasedPorts(List<EnergyNetworkPort> outPorts)
        {
            var ports = Node.Ports;
            for (int i = 0; i < ports.Length; i++)
            {
                if (ports[i].Transform == this.Transform)
                {
                    outPorts.Add(ports[i]);
                }
            }
        }

        /// <summary>
        /// Valid only while connected, since Connection is dereferenced.
        /// </summary>
        public EnergyNetworkPort ConnectedPort => Connection.GetOtherPort(this);

        /// <summary>
        /// Equals TypeUniversal only when every bit of that mask is set.
        /// </summary>
        public EnergyNetworkPortFlags Type => Flags & EnergyNetworkPortFlags.TypeUniversal;
        
        public EnergyNetworkPortFlags Function => Flags & EnergyNetworkPortFlags.FunctionBitsInOut;
        
        public void DebugCheckPortFunctionFlags()
        {
            if (Function == EnergyNetworkPortFlags.FunctionBitsInOut)
            {
                UnityEngine.Debug.LogErrorFormat("Both function flags on one port");
            }
        }
    }
}
