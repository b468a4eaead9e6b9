/*
 * Shared base for placement commands. It holds the placing mode, local and world positions,
 * orientation and an optional anchor entity, and sends them over the network in one fixed order
 * that Read mirrors.
 */
using UnityEngine;

namespace ylands {
    public class PlaceCommandBase<T> : ControlCommandBase<T>
        where T : PlaceCommandBase<T>, new() {
        public PlacingMode Mode;
        /// <summary>
        /// Turns a world position and rotation into the anchor's local frame by removing the
        /// anchor's position and applying its inverse orientation. The anchor's data is refreshed
        /// from its transform first, so the conversion uses its current pose. A null anchor leaves
        /// both values unchanged.
        /// </summary>
        public static void GlobalToLocal(ref Vector3 pos,
                                         ref Quaternion rot,
                                         Entity anchor) {
            if (anchor != null) {
                anchor._LoadDataFromTransform(); //force update transform
                var worldToLocal = Quaternion.Inverse(anchor.Orientation);
                pos = worldToLocal * (pos - anchor.Position);
                rot = worldToLocal * rot;
            }
        }
        public override void Write(UdpKit.UdpPacket packet) {
            base.Write(packet);
            packet.WriteVector3(Position);
            packet.WriteVector3(WorldPosition);
            // Orientation travels as Euler angles and Read rebuilds it with Quaternion.Euler; Mode
            // is sent as a single byte.
            packet.WriteVector3(Orientation.eulerAngles);
            packet.WriteByte((byte)Mode);
            var anchorGuid = Yuid.Empty;
            if (Anchor != null) {
                anchorGuid = Anchor.Uid;
            }
            packet.WriteYuid(anchorGuid);
        }

        public override void Read(UdpKit.UdpPacket packet) {
            base.Read(packet);
            Position = packet.ReadVector3();
            WorldPosition = packet.ReadVector3();
            Orientation = Quaternion.Euler(packet.ReadVector3());
            Mode = (PlacingMode)packet.ReadByte();
            Anchor = g.World.GetEntity(packet.ReadYuid());
        }

        public Vector3 Position { get; protected set; }

        public Vector3 WorldPosition { get; protected set; }

        public Quaternion Orientation { get; protected set; }

        public Entity Anchor { get; protected set; }
    }
}
