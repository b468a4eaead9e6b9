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

        public Yuid Item {get; private set;}
    }
}
