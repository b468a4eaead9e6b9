// Stand-in for UdpKit.UdpEndPoint: an IPv4 address and a port.
using System;

namespace UdpKit
{
    public struct UdpEndPoint : IEquatable<UdpEndPoint>
    {
        public static readonly UdpEndPoint Any = new UdpEndPoint(UdpIPv4Address.Any, 0);

        public readonly UdpIPv4Address Address;
        public readonly ushort Port;

        public UdpEndPoint(UdpIPv4Address address, ushort port)
        {
            Address = address;
            Port = port;
        }

        public UdpEndPoint(UdpIPv4Address address, int port) : this(address, (ushort)port) { }

        /// <summary>
        /// IsWan is a fixed false in this stub, so no end point ever counts as a WAN address;
        /// UdpKit judges it from the address instead.
        /// </summary>
        public bool IsWan { get { return false; } }

        public bool Equals(UdpEndPoint other) { return Address == other.Address && Port == other.Port; }
        public override bool Equals(object obj) { return obj is UdpEndPoint && Equals((UdpEndPoint)obj); }
        public override int GetHashCode() { return (int)Address.Packed ^ (Port << 16); }
        public static bool operator ==(UdpEndPoint a, UdpEndPoint b) { return a.Equals(b); }
        public static bool operator !=(UdpEndPoint a, UdpEndPoint b) { return !a.Equals(b); }
        public override string ToString() { return Address + ":" + Port; }

        public static UdpEndPoint Parse(string endpoint)
        {
            string[] parts = endpoint.Split(':');
            return new UdpEndPoint(UdpIPv4Address.Parse(parts[0]), ushort.Parse(parts[1]));
        }
    }
}
