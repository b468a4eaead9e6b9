// Stand-in for Bolt.IProtocolToken: a user object written into and read from a packet.
using UdpKit;

namespace Bolt
{
    public interface IProtocolToken
    {
        void Read(UdpPacket packet);
        void Write(UdpPacket packet);
    }
}
