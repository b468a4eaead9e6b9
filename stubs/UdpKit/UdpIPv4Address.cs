// Stand-in for UdpKit.UdpIPv4Address: an IPv4 address as four bytes.
using System;

namespace UdpKit
{
    public struct UdpIPv4Address : IEquatable<UdpIPv4Address>
    {
        public static readonly UdpIPv4Address Any = new UdpIPv4Address(0);
        public static readonly UdpIPv4Address Localhost = new UdpIPv4Address(127, 0, 0, 1);

        public readonly uint Packed;

        public UdpIPv4Address(uint packed) { Packed = packed; }

        public UdpIPv4Address(byte a, byte b, byte c, byte d)
        {
            Packed = ((uint)a << 24) | ((uint)b << 16) | ((uint)c << 8) | d;
        }

        public byte Byte0 { get { return (byte)Packed; } }
        public byte Byte1 { get { return (byte)(Packed >> 8); } }
        public byte Byte2 { get { return (byte)(Packed >> 16); } }
        public byte Byte3 { get { return (byte)(Packed >> 24); } }

        public bool Equals(UdpIPv4Address other) { return Packed == other.Packed; }
        public override bool Equals(object obj) { return obj is UdpIPv4Address && Equals((UdpIPv4Address)obj); }
        public override int GetHashCode() { return (int)Packed; }
        public static bool operator ==(UdpIPv4Address a, UdpIPv4Address b) { return a.Packed == b.Packed; }
        public static bool operator !=(UdpIPv4Address a, UdpIPv4Address b) { return a.Packed != b.Packed; }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}", Byte3, Byte2, Byte1, Byte0);
        }

        public static UdpIPv4Address Parse(string address)
        {
            string[] parts = address.Split('.');
            return new UdpIPv4Address(byte.Parse(parts[0]), byte.Parse(parts[1]), byte.Parse(parts[2]), byte.Parse(parts[3]));
        }
    }
}
