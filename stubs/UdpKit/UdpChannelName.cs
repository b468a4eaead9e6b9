// Stand-in for UdpKit.UdpChannelName: the id and name of a stream channel made by
// BoltNetwork.CreateStreamChannel.
using System;

namespace UdpKit
{
    public struct UdpChannelName : IEquatable<UdpChannelName>
    {
        public readonly int Id;
        public readonly string Name;

        public UdpChannelName(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public bool Equals(UdpChannelName other) { return Id == other.Id; }
        public override bool Equals(object obj) { return obj is UdpChannelName && Equals((UdpChannelName)obj); }
        public override int GetHashCode() { return Id; }
        public override string ToString() { return Name; }
    }
}
