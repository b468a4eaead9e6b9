// Stand-in for UdpKit.UdpPlatform: makes the sockets that the transport sends through and keeps
// the clock.
using System.Diagnostics;

namespace UdpKit
{
    public abstract class UdpPlatform
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        public virtual uint GetPrecisionTime() { return (uint)s_Clock.ElapsedMilliseconds; }

        public virtual void NetworkLoopUpdate() { }

        public abstract UdpPlatformSocket CreateSocket();

        public abstract UdpPlatformSocket CreateBroadcastSocket(UdpEndPoint endpoint);
    }
}
