/*
 * Sends a unit's damage to every peer except the entity's owner as a Bolt event, and replays it on
 * each receiver. Fire copies the damage and sends it. Read rebuilds the damage and keeps the
 * source id apart, so Execute can look the source up in the receiving world. Execute then plays
 * hit effects for projectile or actor hits and raises the unit's OnDamageTaken callback. Write and
 * Read rely on the packet's damage-instance helpers to agree on the layout.
 */
using System;
using UdpKit;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    class EvtUnitDamageTaken : UnitScopedUnreliableEvent
    {
        public DamageInstance Damage;
        /// <summary>
        /// Set only by Read. When it is valid, Execute replaces Damage.Source with the entity that
        /// has this id in the receiving world.
        /// </summary>
        protected Yuid _damageSourceId;

        public EvtUnitDamageTaken()
        {
        }

        public static void Fire(BoltEntity boltScript, DamageInstance damage)
        {
            var evt = new EvtUnitDamageTaken();
            // The four fields are copied into a new instance, so the event payload is not the
            // caller's object.
            evt.Damage = new DamageInstance()
            {
                Source = damage.Source,
                Damage = damage.Damage,
                Type = damage.Type,
                Cause = damage.Cause,
            };

            // The owner is left out of the targets, so only the other peers run Execute for this
            // event.
            evt.Send(boltScript, Bolt.EntityTargets.EveryoneExceptOwner);
        }

        public override void Execute(Unit target)
        {
            if (_damageSourceId.IsValid)
            {
                Damage.Source = target.World.GetEntity(_damageSourceId);
            }

            // Only hits by a projectile or an actor get particles and sound; every other cause
            // goes straight to the callback.
            if (Damage.Cause == DamageCause.HIT_BY_PROJECTILE || Damage.Cause == DamageCause.HIT_BY_ACTOR)
            {
                PlayParticlesAndSound(target);
            }

            target.OnDamageTaken(Damage);
        }

        void PlayParticlesAndSound(Unit Target)
        {
            var particleTransform = (Transform)null;
            var particlePosition = Target.Position;

            var source = Damage.Source as Player;
            // Without a source or either transform, the effects stay at the target's own position.
            if (Damage.Source != null && Damage.Source.Transform != null && Target.Transform != null)
            {
                var sourceChestPosition = Damage.Source.Position + Vector3.up * 0.75f;

                if (source != null)
                {
                    // Shift damage source position towards the right shoulder of the player that attacks
                    var forward = Damage.Source.Transform.forward;
                    // Crossing the flattened forward vector with down gives the attacker's
                    // horizontal right. Facing +z gives (1,0,0), scaled to (0.25,0,0), which is
                    // added to a point 1.1 above the player's position.
                    var right = Vector3.Cross(new Vector3(forward.x, 0f, forward.z), Vector3.down).normalized * 0.25f;
                    sourceChestPosition = Damage.Source.Position + Vector3.up * 1.1f + right;
                }

                // In order for the particle to get out of the Unit's collider
                particlePosition = Target.Script.Collider.ClosestPointOnBounds(sourceChestPosition);
 
            }

            // The art kit is chosen from the target and the damage source by the static-entity
            // event's helper, and is shared with that event.
            var artKit = EvtStaticEntityDamageTaken.GetArtKit(Target, Damage.Source);
            var pointAudio = artKit.AudioEffectPoint; 
            // The kit's point audio is tagged as an impact sound before it is played.
            pointAudio._type = ESoundType.ImpactSound;

            CMasterMixer.DebugLogKitUsed(artKit);
            ArtKit.ParticlesAndSoundLocal(particlePosition, pointAudio, artKit.ParticlesEffectPoint, 
                Damage.Source, -1, particleTransform, 1f);
        }

        public override void Read(UdpPacket packet)
        {
            Damage = new DamageInstance();
            packet.ReadDamageInstance(Damage, out _damageSourceId);
        }

        public override void Write(UdpPacket packet)
        {
            packet.WriteDamageInstance(Damage);
        }
    }
}
