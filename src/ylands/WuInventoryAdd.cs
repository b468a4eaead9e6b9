/*
 * Replicates placing an item into a player's inventory slot. Fire applies the change locally and
 * then dispatches the player uid, the item uid, the slot index and the cause. A client resolves
 * both uids and repeats Apply. Apply overwrites the slot and passes the item's object to
 * StoreAndDespawnStaticEntity, together with whether this side is the master.
 */
using ylands.persistence;

namespace ylands {
    public class WuInventoryAdd : EntityScopedWorldUpdateBase {
        private Yuid _itemId;

        public WuInventoryAdd() {
        }

        public static void Fire(Player player, Item item, int slotIndex, InventoryChangeCause cause) {
            Apply(player, item, slotIndex);
            Dispatch(new WuInventoryAdd {
                Player = player,
                AddedItem = item,
                InventoryIndex = slotIndex,
                Cause = cause,
                _entityId = player.Uid,
                _itemId = item.Uid,
            });
        }

        public static void Apply(Player player, Item item, int slotIndex) {
            // The slot is overwritten, not merged, so whatever was there leaves the array.
            player.Inventory.Slots[slotIndex] = item;
            g.StoreAndDespawnStaticEntity(item.Object, player, g.IsMaster);
        }

        protected override void DoSerialize(BinarySerializer s) {
            base.DoSerialize(s);
            s.Write(_itemId);
            s.Write(InventoryIndex);
            s.Write((int) Cause);
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            base.DoDeserialize(d);
            _itemId = new Yuid(d.ReadUInt());
            InventoryIndex = d.ReadInt();
            Cause = (InventoryChangeCause) d.ReadInt();
        }

        public override bool UpdateClientState(ClientGameState state) {
            var world = g.World;
            AddedItem = world.GetItem(_itemId);
            Player = world.GetEntity(_entityId) as Player;

            // Both the item and the player must already exist on the client; otherwise nothing
            // changes and an error is logged.
            if (AddedItem != null && Player != null) {
                Apply(Player, AddedItem, InventoryIndex);
                NotifyLocalListeners(state);
            } else {
                UnityEngine.Debug.LogErrorFormat("Unable to resolve WuContainerSetSlot item={0} entity={1}", _itemId, _entityId);
            }
            return false;
        }

        public Player Player { get; private set; }
        public Item AddedItem { get; private set; }
        public int InventoryIndex { get; private set; }
        public InventoryChangeCause Cause { get; private set; }
    }
}
