/*
 * Breaks an item held by a player. The master calls Fire, which dispatches a world update naming
 * the owner and the item, then applies the break locally; clients replay only the shared part when
 * the update arrives. ApplyCommon zeroes hit points, plays the break effect and refreshes the
 * hotbar. ApplyMaster, run only from Fire, moves an equipped item into the inventory or drops it.
 */
using UnityEngine;

namespace ylands
{
    public class WuBreakItem : EntityScopedWorldUpdateBase
    {
        public Yuid ItemId;

        public WuBreakItem()
        {
        }

        /// <summary>
        /// The update records the owner's uid as the entity id, along with the item's uid, which
        /// UpdateClientState uses to find both again.
        /// </summary>
        public static void Fire(Item item, Player owner)
        {
            WorldUpdate.Dispatch(new WuBreakItem()
            {
                _entityId   = owner.Uid,
                ItemId      = item.Uid
            });

            ApplyCommon(owner, item);
            ApplyMaster(owner, item);
        }

        static void ApplyCommon(Player player, Item item)
        {
            // set item hitpoints to zero
            item.Entity._SetProperty((int)EntityProperties.HP, 0.0f);

            // play break effect
            {
                Vector3 position;
                Transform parent;
                // The effect plays only when the player can report where the item is stored;
                // otherwise it is skipped without notice.
                if (player.GetStoredEntityPosition(item.Entity, out position, out parent))
                {
                    var kit = g.DB.ArtPresets.ItemBreakArt;
                    ArtKit.ParticlesAndSoundLocal(position, kit.AudioEffectPoint, kit.ParticlesEffectPoint, item.Entity, -1, parent, 1.0f, YlandSceneCoroutineHost.Instance);
                }
            }

            // switch hotbar index if this was the active item
            {
                if (item == player.ActiveItem)
                {
                    WuHotbarActiveIndexChange.Apply(player, player._activeHotbarIndex);

                    player.Callbacks.OnActiveHotbarSlotChange();
                }
            }
        }

        static void ApplyMaster(Player player, Item item)
        {
            // drop item if equipped
            var sl = item.Prototype.EquipSlot;
            // True only for items with a real equip slot that currently holds this exact item;
            // items merely carried in the inventory skip the rest.
            var wasEquipped = sl != EquipmentSlot.INVALID && player.GetEquippedItem(sl) == item;
            if (wasEquipped)
            {
                // unequip
                WuEquipmentChange.Fire(player, sl, null);

                // try to sneak it into player's inventory
                var freeInvSlot = player.Inventory.FindFreeSlot();
                // A negative slot index means no room was found, so the item is dropped on the
                // ground instead.
                if (freeInvSlot >= 0)
                {
                    WuInventoryAdd.Fire(player, item, freeInvSlot, InventoryChangeCause.EQUIP_CHANGE);
                }
                else
                {
                    // must drop it
                    Vector3 pos;
                    Quaternion rotation;
                    CmdDrop.SelectDropPosition(item.Object.Prototype.WorldPrefabs[0], player.Position, player.EulerAngles.y,
                        out pos, out rotation);

                    // clear storage before dropping
                    item.Entity._storage = null; 
                    global::ItemUtils.DropItemEntity(item, rotation, pos, true, EntityActivationFlags.PHYSICS);
                }
            }
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            base.DoSerialize(s);
            s.Write(ItemId);
        }

        /// <summary>
        /// Reads the fields in the order DoSerialize writes them: base data first, then the item id
        /// as a uint.
        /// </summary>
        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            ItemId = new Yuid(d.ReadUInt());
        }

        /// <summary>
        /// Both branches return false; a missing player or item is only logged.
        /// </summary>
        public override bool UpdateClientState(ClientGameState state)
        {
            var player = g.World.GetEntity(_entityId) as Player;
            var item = g.World.GetItem(ItemId);
            if (player != null && item != null) 
            {
                ApplyCommon(player, item);
                NotifyLocalListeners(state);
            }
            else
            {
                Debug.LogErrorFormat("WuBreakItem unable to restore item/owner {0}/{1}", ItemId, _entityId);
            }
            return false;
        }
    }
}
