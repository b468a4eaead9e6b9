// Stand-in for UdpKit.NatFeatures: what the master server's NAT probe found (never probed here).
namespace UdpKit
{
    public class NatFeatures
    {
        public bool AllowsUnsolicitedTraffic;
        public bool SupportsEndPointPreservation;
        public bool SupportsHairpinTranslation;
    }
}
