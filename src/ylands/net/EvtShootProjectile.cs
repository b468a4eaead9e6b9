/*
 * Network event carrying a shot's speed, direction and origin; Read must consume the fields in the
 * order Write emits them. Execute rebuilds the ray and fires the player's active ranged weapon,
 * ignoring non-player units and players without one.
 */
using UnityEngine;
using BoltInternal;
using UdpKit;

namespace ylands.net {
	public class EvtShootProjectile : UnitScopedUnreliableEvent {

		public float Speed;
		public Vector3 Direction;
		public Vector3 Origin;

		public override void Read(UdpPacket packet) {
			Speed = packet.ReadFloat();
			Direction = packet.ReadVector3();
			Origin = packet.ReadVector3();
		}

		public override void Write(UdpPacket packet) {
            packet.WriteFloat(Speed);
			packet.WriteVector3(Direction);
			packet.WriteVector3(Origin);
		}

        public override void Execute(Unit target)
        {
            var ray = new Ray
            {
                origin = Origin,
                direction = Direction,
            };

            if ((target is Player player) && player.ActiveRangedWeapon != null)
            {
                player.ActiveRangedWeapon.ReleaseProjectile(player, ray, Speed);
            }
        }

	}
}
