// Stand-in for UdpKit.UdpPlatformSocket: one datagram socket of a platform.
namespace UdpKit
{
    public abstract class UdpPlatformSocket
    {
        protected UdpPlatformSocket(UdpPlatform platform) { Platform = platform; }

        public UdpPlatform Platform { get; private set; }

        public abstract UdpEndPoint EndPoint { get; }
        public abstract bool IsBound { get; }
        public abstract void Bind(UdpEndPoint endpoint);
        public abstract int SendTo(byte[] buffer, int bytesToSend, UdpEndPoint endpoint);
        /// <summary>Returns the number of bytes received, 0 when nothing waits.</summary>
        public abstract int RecvFrom(byte[] buffer, ref UdpEndPoint remoteEndpoint);
        public abstract void Close();
    }
}
