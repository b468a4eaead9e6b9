/*
 * Carries the ID of a spawned entity as one unsigned 32-bit value, the same encoding WriteYuid
 * uses.
 */
using Bolt;
using UdpKit;

namespace ylands.mp
{
    public class SpawnPayloadToken : IProtocolToken
    {
        public Yuid EntityId;

        public void Read(UdpPacket packet)
        {
            EntityId = new Yuid(packet.ReadUInt());
        }

        public void Write(UdpPacket packet)
        {
            packet.WriteUInt(EntityId.Value);
        }
    }
}
