/*
 * Replicates putting an item into one of a player's equipment slots, or clearing that slot. Fire
 * applies the change locally and then dispatches it. Only the player uid (through the base), the
 * item uid and the slot go on the wire, and a client resolves them back to objects and runs the
 * same Apply. Apply reports the old item's unequip before the new item's equip, despawns the new
 * item's entity into the player and then refreshes that slot's visual.
 */
using ylands.persistence;

namespace ylands {
    public class WuEquipmentChange : EntityScopedWorldUpdateBase {
        private Yuid _itemId;

        public WuEquipmentChange()
        {
        }

        /// <summary>
        /// The old item is taken from Apply before dispatch, so listeners can see what was
        /// replaced. A null newEquipment sends Yuid.Empty, which means clearing the slot.
        /// </summary>
        public static void Fire(Player player, EquipmentSlot slot, Item newEquipment) {
            var old = Apply(player, slot, newEquipment);
            Dispatch(new WuEquipmentChange {
                Player = player,
                Slot = slot,
                OldEquipment = old,
                NewEquipment = newEquipment,
                _entityId = player.Uid,
                _itemId = newEquipment != null ? newEquipment.Uid : Yuid.Empty,
            });
        }

        public static Item Apply(Player player, EquipmentSlot slot, Item newEquipment)
        {
            var oldItem = player._equipment[(int) slot];

            if (oldItem != null) {
                player._OnItemUnequipped(oldItem.Prototype);
            }
            player._equipment[(int) slot] = newEquipment;
            if (newEquipment != null) {
                player._OnItemEquipped(newEquipment.Prototype);
                g.StoreAndDespawnStaticEntity(newEquipment.Entity, player, false);
            }
            player._UpdateEquipmentVisual(slot);

            return oldItem;
        }

        protected override void DoSerialize(BinarySerializer s) {
            base.DoSerialize(s);
            s.Write(_itemId);
            s.Write((int) Slot);
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            base.DoDeserialize(d);
            _itemId = new Yuid(d.ReadUInt());
            Slot = (EquipmentSlot) d.ReadInt();
        }

        public override bool UpdateClientState(ClientGameState state) {
            var world = g.World;
            Player = world.GetEntity(_entityId) as Player;
            NewEquipment = _itemId.IsValid ? world.GetItem(_itemId) : null;

            // An empty item id is a valid unequip. A valid id that cannot be found, or a missing
            // player, aborts without changing anything.
            if (Player == null || (NewEquipment == null && _itemId.IsValid)) {
                UnityEngine.Debug.LogErrorFormat("invalid item/player for equip wu {0}/{1}", _entityId, _itemId);
                return false;
            }

            OldEquipment = Apply(Player, Slot, NewEquipment);
            NotifyLocalListeners(state);

            return false;
        }

        public Player Player { get; private set; }
        public EquipmentSlot Slot { get; private set; }
        public Item OldEquipment { get; private set; }
        public Item NewEquipment { get; private set; }
    }
}
