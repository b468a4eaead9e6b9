// Stand-in for UdpKit.UdpChannelMode: how a stream channel delivers its data.
namespace UdpKit
{
    public enum UdpChannelMode
    {
        Unreliable = 0,
        Reliable = 1,
    }
}
