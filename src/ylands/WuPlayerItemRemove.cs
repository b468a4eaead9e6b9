/*
 * Carries a player uid, handed to the base as _entityId, and an item uid. Fire fills both, and
 * this class serializes only the item uid after the base data, reading it back in the same place.
 */
using ylands.persistence;

namespace ylands {
    internal class WuPlayerItemRemove : EntityScopedWorldUpdateBase {
        public WuPlayerItemRemove() {
        }

        public static void Fire(Yuid player, Yuid item) {
            Dispatch(new WuPlayerItemRemove {
                _entityId = player,
                Item = item
            });
        }

        protected override void DoSerialize(BinarySerializer s) {
            base.DoSerialize(s);
            s.Write(Item);
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            base.DoDeserialize(d);
            Item = new Yuid(d.ReadUInt());
        }

        public Yuid Item {get; private set;}
    }
}
