// Stand-in for UdpKit.UdpSession: a game session found on the LAN or announced by this host.
using System;

namespace UdpKit
{
    public class UdpSession
    {
        public Guid Id;
        public string HostName;
        public byte[] HostData;
        public UdpSessionSource Source;
        public UdpEndPoint WanEndPoint;
        public UdpEndPoint LanEndPoint;
        public int ConnectionsCurrent;
        public int ConnectionsMax;
        public DateTime LastSeen;

        public bool HasWan { get { return WanEndPoint.Address != UdpIPv4Address.Any; } }
        public bool HasLan { get { return LanEndPoint.Address != UdpIPv4Address.Any; } }
    }
}
