/*
 * Performs a mount action locally and replicates it as a world update. Fire applies
 * MountModule.Enter at once and then dispatches the mount and player Yuids. Each receiver looks
 * both up in g.World and applies the same Enter.
 */
using UnityEngine;

namespace ylands
{
    public class WuMountAnimal : WorldUpdate
    {
        private Yuid MountId;
        private Yuid PlayerId;

        public static void Fire(MountModule mount, Player player)
        {
            Apply(mount, player);
            Dispatch(new WuMountAnimal()
            {
                MountId = mount.Entity.Uid,
                PlayerId = player.Uid
            });
        }

        /// <summary>
        /// Writes MountId then PlayerId; DoDeserialize must read them back in this order.
        /// </summary>
        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            s.Write(MountId);
            s.Write(PlayerId);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            MountId = new Yuid(d.ReadUInt());
            PlayerId = new Yuid(d.ReadUInt());
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            var mount = g.World.GetEntity(MountId).GetModule<MountModule>();
            var player = g.World.GetEntity(PlayerId) as Player;
            Apply(mount, player);
            return base.UpdateClientState(state);
        }

        public static void Apply(MountModule mount, Player player)
        {
            mount.Enter(player);
        }
    }
}
