using UdpKit;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Packet helpers: a Vector3 as three full floats, x, y, z.
    /// </summary>
    public static class BoltUtils
    {
        public static Vector3 ReadVector3(UdpPacket packet)
        {
            float x = packet.ReadFloat();
            float y = packet.ReadFloat();
            float z = packet.ReadFloat();
            return new Vector3(x, y, z);
        }

        public static void WriteVector3(UdpPacket packet, Vector3 value)
        {
            packet.WriteFloat(value.x);
            packet.WriteFloat(value.y);
            packet.WriteFloat(value.z);
        }
    }
}
