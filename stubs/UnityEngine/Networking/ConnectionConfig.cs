// Stand-in for the engine (UnityEngine.Networking.ConnectionConfig / HostTopology): the channels of a connection and a host's connection count.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class ConnectionConfig
    {
        readonly List<QosType> m_Channels = new List<QosType>();

        public int ChannelCount => m_Channels.Count;

        public byte AddChannel(QosType value)
        {
            m_Channels.Add(value);
            return (byte)(m_Channels.Count - 1);
        }
    }

    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxConnections;
        }

        public ConnectionConfig DefaultConfig { get; }
        public int MaxDefaultConnections { get; }
    }
}
