/*
 * Sends the last lock id allocated on the sending side as a single uint. A client passes it to the
 * world's _ClientIncrementNextLockId.
 */
using ylands.persistence;

namespace ylands {
    internal class WuSyncNextLockId : WorldUpdate {
        public WuSyncNextLockId() { }

        public static void Fire(uint lockId) {
            Dispatch(new WuSyncNextLockId {
                LastAllocatedLockId = lockId
            });
        }

        public override bool UpdateClientState(ClientGameState state) {
            g.World._ClientIncrementNextLockId(LastAllocatedLockId);
            return false;
        }

        protected override void DoDeserialize(BinaryDeserializer d)
        {
            LastAllocatedLockId = d.ReadUInt();
        }

        protected override void DoSerialize(BinarySerializer s) {
            s.Write(LastAllocatedLockId);
        }

        public uint LastAllocatedLockId;
    }
}
