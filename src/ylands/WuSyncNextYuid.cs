/*
 * Sends the last allocated uid as a single uint. A client reports it to the world through
 * _ClientNotifyUsedYuid, the same call WuEntityCreate makes for each created entity.
 */
using ylands.persistence;

namespace ylands {
    internal class WuSyncNextYuid : WorldUpdate {
        public WuSyncNextYuid() { }

        public static void Fire(uint uid) {
            Dispatch(new WuSyncNextYuid {
                LastAllocatedYuid = uid
            });
        }

        public override bool UpdateClientState(ClientGameState state) {
            g.World._ClientNotifyUsedYuid(LastAllocatedYuid);
            return false;
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            LastAllocatedYuid = d.ReadUInt();
        }

        protected override void DoSerialize(BinarySerializer s) {
            s.Write(LastAllocatedYuid);
        }

        public uint LastAllocatedYuid;
    }
}
