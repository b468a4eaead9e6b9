/*
 * Network update that puts a player into ragdoll. Fire dispatches the update and applies it on the
 * sending side straight away. Receivers apply it in UpdateClientState after looking the player up
 * by PlayerId, and do nothing if there is no such player. Every path ends in
 * RagdollHelper.SetupLocalPlayerRagdoll.
 */
using UnityEngine;

namespace ylands
{
    public class WuEnterRagdoll : WorldUpdate
    {
        public Yuid PlayerId;

        public int InitialForceRigidBodyTarget;

        public Vector3 InitialForce;

        public bool Force;

        public static void Fire(Player player, Vector3 initialForce, int initialForceTarget, bool force = false)
        {
            var wu = new WuEnterRagdoll()
            {
                PlayerId = player.Uid,
                InitialForce = initialForce,
                InitialForceRigidBodyTarget = initialForceTarget,
                Force = force
            };
            Dispatch(wu);

            Apply(player, initialForce, initialForceTarget, force);
        }

        public static void Fire(Player player)
        {
            // Default launch: a velocity change of (0, 0, −2) on the ragdoll's first child
            // rigidbody, without overriding invincibility.
            Fire(player, Vector3.back * 2, 0, false);
        }

        private static void Apply(Player player, Vector3 initialForce, int initialForceTarget, bool force)
        {
            RagdollHelper.SetupLocalPlayerRagdoll(
                    player,
                    initialForce,
                    initialForceTarget,
                    force);
        }

        /// <summary>
        /// Field order here must match DoDeserialize, which reads PlayerId back as a uint.
        /// </summary>
        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            s.Write(PlayerId);
            s.Write(InitialForceRigidBodyTarget);
            s.Write(InitialForce);
            s.Write(Force);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            PlayerId = new Yuid(d.ReadUInt());
            InitialForceRigidBodyTarget = d.ReadInt();
            InitialForce = d.ReadVector3();
            Force = d.ReadBool();
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            var player = g.World.GetEntity(PlayerId) as Player;
            if (player != null)
            {
                Apply(player, InitialForce, InitialForceRigidBodyTarget, Force);
            }

            return base.UpdateClientState(state);
        }
    }
}
