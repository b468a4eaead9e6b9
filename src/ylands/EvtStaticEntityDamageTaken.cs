using Bolt;
using UdpKit;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Hit feedback for an entity that is not a unit: the master plays the hit's particles and
    /// sound and sends the damage to the clients, which play them too and tell their world of the
    /// damage (for the hit flash).
    /// </summary>
    public class EvtStaticEntityDamageTaken : GlobalUnreliableEvent
    {
        public DamageInstance Damage;
        Yuid _entityId;
        Yuid _damageSourceId;

        public static void Fire(Entity entity, DamageInstance damage)
        {
            if (!IsHit(damage))
                return;

            if (g.WithUi)
                PlayParticlesAndSound(entity, damage.Source);

            if (g.IsMaster)
            {
                new EvtStaticEntityDamageTaken
                {
                    _entityId = entity.Uid,
                    Damage = damage
                }.Send(GlobalTargets.OnlyClients);
            }
        }

        /// <summary>
        /// The hit art of the attacker's active item, or of the attacker itself, on the target.
        /// </summary>
        public static ArtKit GetArtKit(Entity target, Entity source)
        {
            var attackArt = g.DB.ArtPresets.AttackArt;
            var player = source as Player;
            if (player != null && player.ActiveItem != null)
                return attackArt.Get(player.ActiveItem, target);
            if (source != null)
                return attackArt.Get(EntityUtility.GetEntityArt(source), EntityUtility.GetEntityArt(target));
            return attackArt.Default;
        }

        public override void Execute(WorldData world)
        {
            var entity = world.GetEntity(_entityId);
            if (entity == null)
                return;

            if (_damageSourceId.IsValid)
                Damage.Source = world.GetEntity(_damageSourceId);

            world.OnEntityDamaged.Invoke(entity, Damage);
            PlayParticlesAndSound(entity, Damage.Source);
        }

        static bool IsHit(DamageInstance damage)
        {
            return damage.Cause == DamageCause.HIT_BY_PROJECTILE || damage.Cause == DamageCause.HIT_BY_ACTOR;
        }

        static void PlayParticlesAndSound(Entity target, Entity source)
        {
            var kit = GetArtKit(target, source);
            var audio = kit.AudioEffectPoint;
            audio._type = ESoundType.ImpactSound;

            CMasterMixer.DebugLogKitUsed(kit);
            ArtKit.ParticlesAndSoundLocal(target.Position, audio, kit.ParticlesEffectPoint, source);
        }

        public override void Write(UdpPacket packet)
        {
            packet.WriteYuid(_entityId);
            packet.WriteDamageInstance(Damage);
        }

        public override void Read(UdpPacket packet)
        {
            _entityId = packet.ReadYuid();
            Damage = new DamageInstance();
            packet.ReadDamageInstance(Damage, out _damageSourceId);
        }
    }
}
