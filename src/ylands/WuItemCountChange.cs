/*
 * Replicates a new stack count for an item. The update is scoped to the item's holder when it has
 * one, and to the item itself otherwise. Only the item uid, the cause bits and the new count are
 * sent. A client reads OldCount from its own copy of the item before setting the new count.
 */
using ylands.persistence;

namespace ylands {
    internal class WuItemCountChange : EntityScopedWorldUpdateBase {
        private Yuid _itemId;
        private uint _causeBits;
        
        public WuItemCountChange() {
        }

        public static void Fire(Item item, int newCount, int oldCount, uint cause) {
            Dispatch(new WuItemCountChange {
                _entityId = (item.Object.Storage == null) ? item.Uid : item.Object.Storage.Uid,
                _itemId = item.Uid,
                _causeBits = cause,
                Item = item,
                NewCount = newCount,
                OldCount = oldCount,
            });
        }

        protected override void DoSerialize(BinarySerializer s) {
            base.DoSerialize(s);
            s.Write(_itemId);
            s.Write(_causeBits);
            s.Write(NewCount);
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            base.DoDeserialize(d);
            _itemId = new Yuid(d.ReadUInt());
            _causeBits = d.ReadUInt();
            NewCount = d.ReadInt();
        }

        public override bool UpdateClientState(ClientGameState state) {
            Item = g.World.GetItem(_itemId);
            if (Item != null) {
                OldCount = Item.Count;
                Item._SetCountClient(NewCount);
                NotifyLocalListeners(state);
            }
            return false;
        }

        public Item Item { get; private set; }
        public int NewCount { get; private set; }
        public int OldCount { get; private set; }

        /// <summary>
        /// The low 16 bits of the cause word hold the enum value and the high 16 bits are returned
        /// separately: 0x00030002 gives Cause 2 and CauseTopBits 3.
        /// </summary>
        public ItemCountChangeCause Cause {
            get { return (ItemCountChangeCause)(_causeBits & 65535); }
        }
        public ushort CauseTopBits {
            get { return (ushort)(_causeBits >> 16);}
        }
    }
}
