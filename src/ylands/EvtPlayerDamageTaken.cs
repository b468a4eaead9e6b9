/*
 * Carries a player's damage to every peer except the owner, adding hit zone and resulting HP to
 * the base unit damage event. Fire copies the damage fields into a new event and sends it; on
 * receipt, Execute resolves the source entity, sets HP on clients, notifies listeners, and for
 * projectile or actor hits plays effects, a hit animation and a local health icon refresh.
 */
using UdpKit;
using UnityEngine;

namespace ylands
{
	class EvtPlayerDamageTaken : EvtUnitDamageTaken {
		public int HitZone;
		public float ResultingHp;

		public static void Fire(BoltEntity boltScript, DamageInstance damage, int hitzone, float newHp) {
			new EvtPlayerDamageTaken {
				Damage = new DamageInstance {
					Source = damage.Source,
					Damage = damage.Damage,
					Type = damage.Type,
					Cause = damage.Cause
				},
				HitZone = hitzone,
				ResultingHp = newHp
			}.Send(boltScript, Bolt.EntityTargets.EveryoneExceptOwner);
		}

		public override void Execute(Unit target) {
			Player player = target as Player;

			// Only the source id crosses the wire, so the source entity is looked up on this peer.
			if (_damageSourceId.IsValid) {
				Damage.Source = target.World.GetEntity(_damageSourceId);
			}

			if (g.IsClient) {
				// Clients take the sender's HP value as is and raise the change callback;
				// non-client peers leave HP unchanged here.
				player._properties[(int)PlayerProperties.HP] = this.ResultingHp;
				player.Callbacks.OnHpChanged.Invoke(player);
			}

			player.OnDamageTaken.Invoke(this.Damage);

			if (Damage.Cause == DamageCause.HIT_BY_PROJECTILE || Damage.Cause == DamageCause.HIT_BY_ACTOR) {
				PlayParticlesAndSound(player, this.Damage.Source, this.HitZone);
				player.Script.Animations.PlayRandomHitAnim();
				if (player.IsLocal && ylands.gui.YGUIStatsIconsManager.Instance) {
					ylands.gui.YGUIStatsIconsManager.Instance.UpdateHealthIcons();
				}
			}
		}

		private static void PlayParticlesAndSound(Player Target, Entity Source, int zone) {
			// Effects spawn at the hit zone's position and are parented to that zone.
			Target.GetHitZonePosition(zone, out var position, out var hitzone);

			var kit = EvtStaticEntityDamageTaken.GetArtKit(Target, Source);
			var audio = kit.AudioEffectPoint; //Copy struct
			audio._type = ESoundType.ImpactSound;

			CMasterMixer.DebugLogKitUsed(kit);

			ArtKit.ParticlesAndSoundLocal(position,
				audio,
				kit.ParticlesEffectPoint,
				Source,
				parent: hitzone);
		}

		public override void Read(UdpPacket packet) {
			base.Read(packet);

			// The hit zone travels as a short, so Read must mirror Write: base fields, then short,
			// then float.
			this.HitZone = packet.ReadShort();
			this.ResultingHp = packet.ReadFloat();
		}

		public override void Write(UdpPacket packet) {
			base.Write(packet);

			packet.WriteShort((short)this.HitZone);
			packet.WriteFloat(this.ResultingHp);
		}
	}
}
