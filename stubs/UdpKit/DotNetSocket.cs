// Stand-in for UdpKit.DotNetSocket: a non-blocking UDP socket of the framework.
using System.Net;
using System.Net.Sockets;

namespace UdpKit
{
    public class DotNetSocket : UdpPlatformSocket
    {
        readonly Socket m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        bool m_Bound;

        public DotNetSocket(UdpPlatform platform) : base(platform)
        {
            m_Socket.Blocking = false;
        }

        public override UdpEndPoint EndPoint { get { return Convert((IPEndPoint)m_Socket.LocalEndPoint); } }
        public override bool IsBound { get { return m_Bound; } }

        public override void Bind(UdpEndPoint endpoint)
        {
            m_Socket.Bind(Convert(endpoint));
            m_Bound = true;
        }

        public override int SendTo(byte[] buffer, int bytesToSend, UdpEndPoint endpoint)
        {
            return m_Socket.SendTo(buffer, 0, bytesToSend, SocketFlags.None, Convert(endpoint));
        }

        public override int RecvFrom(byte[] buffer, ref UdpEndPoint remoteEndpoint)
        {
            if (m_Socket.Available == 0)
                return 0;
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                int received = m_Socket.ReceiveFrom(buffer, ref from);
                remoteEndpoint = Convert((IPEndPoint)from);
                return received;
            }
            catch (SocketException)
            {
                return 0;
            }
        }

        public override void Close() { m_Socket.Close(); }

        static IPEndPoint Convert(UdpEndPoint endpoint)
        {
            UdpIPv4Address a = endpoint.Address;
            return new IPEndPoint(new IPAddress(new byte[] { a.Byte3, a.Byte2, a.Byte1, a.Byte0 }), endpoint.Port);
        }

        static UdpEndPoint Convert(IPEndPoint endpoint)
        {
            byte[] b = endpoint.Address.GetAddressBytes();
            return new UdpEndPoint(new UdpIPv4Address(b[0], b[1], b[2], b[3]), (ushort)endpoint.Port);
        }
    }
}
