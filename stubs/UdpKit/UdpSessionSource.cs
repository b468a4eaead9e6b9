// Stand-in for UdpKit.UdpSessionSource: where a session in the session list was found.
namespace UdpKit
{
    public enum UdpSessionSource
    {
        Lan = 0,
        Zeus = 1,
        Photon = 2,
        Unity = 3,
        Local = 4,
    }
}
