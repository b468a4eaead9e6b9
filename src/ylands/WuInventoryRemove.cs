/*
 * Replicates emptying one of a player's inventory slots. Fire removes the item locally, dispatches
 * the slot index, the item's count before removal and the cause, and then clears the item from the
 * hotbar. The item uid is not sent: a client empties the same index and takes the removed item
 * from its own inventory.
 */
using ylands.persistence;

namespace ylands {
    public class WuInventoryRemove : EntityScopedWorldUpdateBase {
        public WuInventoryRemove() {
        }

        public static void Fire(Player player, int index, InventoryChangeCause cause) {
            // Precondition: the slot at index holds an item, since its Count is read right after
            // this.
            var removedItem = Apply(player, index);
            Dispatch(new WuInventoryRemove {
                Player = player,
                RemovedItem = removedItem,
                InventoryIndex = index,
                _entityId = player.Uid,
                ItemCountBeforeRemoval = removedItem.Count,
                Cause = cause,
            });
            player._ClearFromHotbar(removedItem);
        }

        /// <summary>
        /// Clears the slot and detaches the item's entity from its holder, then returns the
        /// previous occupant, or null when the slot was empty.
        /// </summary>
        private static Item Apply(Player player, int index) {
            var item = player._inventory[index];
            player._inventory[index] = null;
            if (item != null) {
                item.Entity._storage = null;
            }
            return item;
        }

        public override bool UpdateClientState(ClientGameState state) {
            var world = g.World;
            Player = world.GetEntity(_entityId) as Player;

            if (Player != null) {
                RemovedItem = Apply(Player, InventoryIndex);
                NotifyLocalListeners(state);
            } else {
                UnityEngine.Debug.LogErrorFormat("Unable to resolve WuInventoryRemove entity={0}", _entityId);
            }

            return false;
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            base.DoDeserialize(d);
            InventoryIndex = d.ReadInt();
            ItemCountBeforeRemoval = d.ReadInt();
            Cause = (InventoryChangeCause) d.ReadInt();
        }

        protected override void DoSerialize(BinarySerializer s) {
            base.DoSerialize(s);
            s.Write(InventoryIndex);
            s.Write(ItemCountBeforeRemoval);
            s.Write((int) Cause);
        }

        public Player Player { get; private set; }
        public Item RemovedItem { get; private set; }
        public int InventoryIndex { get; private set; }
        public int ItemCountBeforeRemoval { get; private set; }
        public InventoryChangeCause Cause { get; private set; }
    }
}
