// Stand-in for UdpKit.DotNetPlatform: the platform over the framework's UDP sockets.
namespace UdpKit
{
    public class DotNetPlatform : UdpPlatform
    {
        public override UdpPlatformSocket CreateSocket() { return new DotNetSocket(this); }

        public override UdpPlatformSocket CreateBroadcastSocket(UdpEndPoint endpoint) { return new DotNetSocket(this); }
    }
}
