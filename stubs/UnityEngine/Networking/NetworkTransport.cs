// Stand-in for the engine (UnityEngine.Networking.NetworkTransport): hosts are UDP sockets on the loopback address;
// connect, data, keep-alive and disconnect go as datagrams (a kind byte, the channel byte, the payload), so processes
// of this machine talk for real. Loopback does not lose datagrams, so nothing is resent but an unanswered connect;
// a connect left unanswered, or a connection not heard from, ends with a timeout. As the engine's transport, each host
// keeps its connections alive on a thread of its own, so a long frame of one end does not drop the link.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public static class NetworkTransport
    {
        const byte KindConnect = 1, KindAccept = 2, KindData = 3, KindDisconnect = 4, KindAlive = 5;
        const int MaxMessage = 65000;
        /// <summary>
        /// These times are fixed here; in Unity they come from the ConnectionConfig, which has
        /// connect and disconnect timeouts and which here holds only channels.
        /// </summary>
        const float ConnectRetry = 1f, ConnectTimeout = 10f, AliveEvery = 1f, SilenceTimeout = 10f;

        class Connection
        {
            public int Id;
            public IPEndPoint Remote;
            public bool Established;
            public float StartedAt, LastTry, LastHeard, LastSent;
        }

        struct TransportEvent
        {
            public NetworkEventType Type;
            public int ConnectionId;
            public int ChannelId;
            public byte[] Data;
            public NetworkError Error;
        }

        class Host
        {
            public UdpClient Socket;
            public System.Threading.Timer Alive;
            public HostTopology Topology;
            public int NextConnectionId = 1;
            public readonly Dictionary<int, Connection> Connections = new Dictionary<int, Connection>();
            public readonly Queue<TransportEvent> Events = new Queue<TransportEvent>();

            public Connection Find(IPEndPoint remote)
            {
                foreach (var c in Connections.Values)
                    if (c.Remote.Equals(remote))
                        return c;
                return null;
            }

            public void Send(Connection c, byte kind, int channel, byte[] payload, int size)
            {
                var datagram = new byte[2 + size];
                datagram[0] = kind;
                datagram[1] = (byte)channel;
                if (size > 0)
                    Buffer.BlockCopy(payload, 0, datagram, 2, size);
                c.LastSent = Now;
                try { Socket.Send(datagram, datagram.Length, c.Remote); }
                catch (SocketException) { }
            }
        }

        static readonly Dictionary<int, Host> s_Hosts = new Dictionary<int, Host>();
        static int s_NextHostId;
        static bool s_Initialized;

        static float Now => Time.realtimeSinceStartup;

        public static void Init() { s_Initialized = true; }

        public static void Shutdown()
        {
            foreach (var id in new List<int>(s_Hosts.Keys))
                RemoveHost(id);
            s_Initialized = false;
        }

        public static int AddHost(HostTopology topology) { return AddHost(topology, 0); }

        public static int AddHost(HostTopology topology, int port)
        {
            if (!s_Initialized)
                return -1;
            UdpClient socket;
            try { socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)); }
            catch (SocketException) { return -1; }
            int id = s_NextHostId++;
            var host = new Host { Socket = socket, Topology = topology };
            host.Alive = new System.Threading.Timer(_ => KeepAlive(host), null, 0, (int)(AliveEvery * 1000));
            s_Hosts.Add(id, host);
            return id;
        }

        public static bool RemoveHost(int hostId)
        {
            Host host;
            if (!s_Hosts.TryGetValue(hostId, out host))
                return false;
            host.Alive.Dispose();
            lock (host) host.Connections.Clear(); // a keep-alive already due sends to none
            host.Socket.Close();
            s_Hosts.Remove(hostId);
            return true;
        }

        public static int Connect(int hostId, string address, int port, int exeptionConnectionId, out byte error)
        {
            Host host;
            if (!s_Hosts.TryGetValue(hostId, out host))
            {
                error = (byte)NetworkError.WrongHost;
                return 0;
            }
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip))
            {
                error = (byte)NetworkError.DNSFailure;
                return 0;
            }
            if (host.Connections.Count >= host.Topology.MaxDefaultConnections)
            {
                error = (byte)NetworkError.NoResources;
                return 0;
            }
            var c = new Connection { Id = host.NextConnectionId++, Remote = new IPEndPoint(ip, port), StartedAt = Now, LastTry = Now };
            lock (host) host.Connections.Add(c.Id, c);
            host.Send(c, KindConnect, 0, null, 0);
            error = (byte)NetworkError.Ok;
            return c.Id;
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            Host host;
            Connection c;
            if (!s_Hosts.TryGetValue(hostId, out host))
                error = (byte)NetworkError.WrongHost;
            else if (!host.Connections.TryGetValue(connectionId, out c) || !c.Established)
                error = (byte)NetworkError.WrongConnection;
            else if (channelId < 0 || channelId >= Math.Max(1, host.Topology.DefaultConfig.ChannelCount))
                error = (byte)NetworkError.WrongChannel;
            else if (size > MaxMessage)
                error = (byte)NetworkError.MessageToLong;
            else
            {
                // The channel's QosType is not used: data on any channel goes as one datagram,
                // with no ordering or fragmenting, where Unity keeps order and fragments for the
                // channel kinds that ask for it.
                host.Send(c, KindData, channelId, buffer, size);
                error = (byte)NetworkError.Ok;
                return true;
            }
            return false;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            Host host;
            Connection c;
            if (!s_Hosts.TryGetValue(hostId, out host))
            {
                error = (byte)NetworkError.WrongHost;
                return false;
            }
            if (!host.Connections.TryGetValue(connectionId, out c))
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            host.Send(c, KindDisconnect, 0, null, 0);
            lock (host) host.Connections.Remove(connectionId);
            error = (byte)NetworkError.Ok;
            return true;
        }

        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = channelId = receivedSize = 0;
            Host host;
            if (!s_Hosts.TryGetValue(hostId, out host))
            {
                error = (byte)NetworkError.WrongHost;
                return NetworkEventType.Nothing;
            }
            lock (host) Pump(host);
            if (host.Events.Count == 0)
            {
                error = (byte)NetworkError.Ok;
                return NetworkEventType.Nothing;
            }
            TransportEvent e = host.Events.Peek();
            connectionId = e.ConnectionId;
            channelId = e.ChannelId;
            if (e.Data != null)
            {
                receivedSize = e.Data.Length;
                // A message longer than the buffer stays queued, to be received again into a bigger one.
                if (e.Data.Length > bufferSize)
                {
                    error = (byte)NetworkError.MessageToLong;
                    return NetworkEventType.Nothing;
                }
                Buffer.BlockCopy(e.Data, 0, buffer, 0, e.Data.Length);
            }
            host.Events.Dequeue();
            error = (byte)e.Error;
            return e.Type;
        }

        // The host's own thread: each established connection not sent to for a while gets a keep-alive.
        static void KeepAlive(Host host)
        {
            lock (host)
                foreach (var c in host.Connections.Values)
                    if (c.Established && Now - c.LastSent > AliveEvery)
                        host.Send(c, KindAlive, 0, null, 0);
        }

        // Reads every waiting datagram into the host's events and retries or gives up unanswered connects.
        static void Pump(Host host)
        {
            while (host.Socket.Available > 0)
            {
                var remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try { datagram = host.Socket.Receive(ref remote); }
                catch (SocketException) { continue; }
                if (datagram.Length < 2)
                    continue;
                Connection c = host.Find(remote);
                if (c != null)
                    c.LastHeard = Now;
                switch (datagram[0])
                {
                    case KindConnect:
                        if (c == null)
                        {
                            if (host.Connections.Count >= host.Topology.MaxDefaultConnections)
                                break;
                            c = new Connection { Id = host.NextConnectionId++, Remote = remote, LastHeard = Now };
                            host.Connections.Add(c.Id, c);
                        }
                        host.Send(c, KindAccept, 0, null, 0);
                        if (!c.Established)
                        {
                            c.Established = true;
                            host.Events.Enqueue(new TransportEvent { Type = NetworkEventType.ConnectEvent, ConnectionId = c.Id });
                        }
                        break;
                    case KindAccept:
                        if (c != null && !c.Established)
                        {
                            c.Established = true;
                            host.Events.Enqueue(new TransportEvent { Type = NetworkEventType.ConnectEvent, ConnectionId = c.Id });
                        }
                        break;
                    case KindData:
                        if (c != null && c.Established)
                        {
                            var data = new byte[datagram.Length - 2];
                            Buffer.BlockCopy(datagram, 2, data, 0, data.Length);
                            host.Events.Enqueue(new TransportEvent { Type = NetworkEventType.DataEvent, ConnectionId = c.Id, ChannelId = datagram[1], Data = data });
                        }
                        break;
                    case KindDisconnect:
                        if (c != null)
                        {
                            host.Connections.Remove(c.Id);
                            host.Events.Enqueue(new TransportEvent { Type = NetworkEventType.DisconnectEvent, ConnectionId = c.Id });
                        }
                        break;
                }
            }
            foreach (var c in new List<Connection>(host.Connections.Values))
            {
                if (c.Established)
                {
                    if (Now - c.LastHeard > SilenceTimeout)
                    {
                        host.Connections.Remove(c.Id);
                        host.Events.Enqueue(new TransportEvent { Type = NetworkEventType.DisconnectEvent, ConnectionId = c.Id, Error = NetworkError.Timeout });
                    }
                    continue;
                }
                if (Now - c.StartedAt > ConnectTimeout)
                {
                    host.Connections.Remove(c.Id);
                    host.Events.Enqueue(new TransportEvent { Type = NetworkEventType.DisconnectEvent, ConnectionId = c.Id, Error = NetworkError.Timeout });
                }
                else if (Now - c.LastTry > ConnectRetry)
                {
                    c.LastTry = Now;
                    host.Send(c, KindConnect, 0, null, 0);
                }
            }
        }
    }
}
