/*
 * Replicates swapping two of a player's inventory slots. Fire dispatches the slot pair and then
 * swaps locally. A client looks up the player and performs the same swap, skipping it when the
 * player is unknown. Swapping the same pair twice restores the original order.
 */
using ylands.persistence;

namespace ylands {
    internal class WuInventorySwap : EntityScopedWorldUpdateBase {
        public WuInventorySwap() {
        }

        public static void Fire(Player player, int slot1, int slot2)
        {
            Dispatch(new WuInventorySwap {
                _entityId = player.Uid,
                Slot1 = slot1,
                Slot2 = slot2,
            });
            Apply(player, slot1, slot2);
        }

        public static void Apply(Player player, int slot1, int slot2) {
            // Both array elements are passed by reference, so equal indices leave the inventory
            // unchanged.
            Swapper.Swap(ref player.Inventory.Slots[slot1], ref player.Inventory.Slots[slot2]);
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            var player = g.World.GetEntity(_entityId) as Player;
            if (player != null)
            {
                Apply(player, Slot1, Slot2);
            }
            return base.UpdateClientState(state);
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            base.DoDeserialize(d);
            Slot1 = d.ReadInt();
            Slot2 = d.ReadInt();
        }

        protected override void DoSerialize(BinarySerializer s) {
            base.DoSerialize(s);
            s.Write(Slot1);
            s.Write(Slot2);
        }

        public int Slot1;
        public int Slot2;
    }
}
