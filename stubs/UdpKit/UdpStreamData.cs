// Stand-in for UdpKit.UdpStreamData: one block of bytes received on a stream channel.
namespace UdpKit
{
    public class UdpStreamData
    {
        public UdpChannelName Channel;
        public byte[] Data;
    }
}
