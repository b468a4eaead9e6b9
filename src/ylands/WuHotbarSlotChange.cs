/*
 * Replicates the content of one hotbar slot. Fire applies the change locally before dispatching
 * it. The content is sent as a type byte followed by a type-specific reference (an item reference,
 * or a database asset ID plus a variant), so a client rebuilds the content from its own world and
 * database. The slot index is written last.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands {
    internal class WuHotbarSlotChange : EntityScopedWorldUpdateBase {
        public WuHotbarSlotChange() {
        }

        public static void Fire(Player player, HotbarSlotData content, int index) {
            var wu = new WuHotbarSlotChange {
                _entityId = player.Uid,
                Content = content,
                Index = index,
                Player = player,
            };
            Apply(player, content, index);
            Dispatch(wu);
        }

        /// <summary>
        /// Only the active slot drives the player's held state, so other slots are written without
        /// further work.
        /// </summary>
        public static void Apply(Player player, HotbarSlotData content, int index) {
            player._hotbarSlots[index] = content;
            if (player._activeHotbarIndex == index) {
                player._MatchStateWithActiveHotbarSlot();
            }
        }

        /// <summary>
        /// The callback runs only when the changed slot is the active one. An exception from it is
        /// logged and does not escape to the caller.
        /// </summary>
        public override void NotifyLocalListeners(ClientGameState state) {
            base.NotifyLocalListeners(state);
            if (Player.GetActiveHotbarSlotIndex() == Index) {
                try {
                    Player.Callbacks.OnActiveHotbarSlotChange.Invoke();
                }
                catch (System.Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            Player = (Player) g.GameState.World.GetEntity(_entityId);
            Apply(Player, Content, Index);
            NotifyLocalListeners(state);
            return false;
        }

        protected override void DoSerialize(BinarySerializer s) {
            base.DoSerialize(s);
            var data = Content;
            // The type byte decides which fields follow, so DoDeserialize must switch on the same
            // values and read the same fields in the same order.
            s.Write((byte) data.Type);
            switch (data.Type) {
                case HotbarSlotContentType.EMPTY:
                    break;
                case HotbarSlotContentType.ITEM:
                    s.Write(new YItemReference(data.Item));
                    break;
                // These four types all send their DataDefinition's ID as an int and then the
                // variant.
                case HotbarSlotContentType.CUBE_ANIMAL:
                case HotbarSlotContentType.CUBE_ENTITY:
                case HotbarSlotContentType.RECIPE:
                case HotbarSlotContentType.CUBE_VEHICLE:
                    s.Write((int) (data.Data as DataDefinition).ID);
                    s.Write(data.Variant);
                    break;
                // A spawn-chain link sends the ID of its prototype entity, and the reader resolves
                // it back through that entity's ParentLink.
                case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                    s.Write((int) data.Link.Prototype.ID);
                    s.Write(data.Variant);
                    break;
                default:
                    CDebug.UnhandledCase(data.Type);
                    break;
            }
            
            s.Write(Index);
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            base.DoDeserialize(d);
            var data = new HotbarSlotData();
            data.Type = (HotbarSlotContentType) d.ReadByte();
            switch (data.Type) {
                case HotbarSlotContentType.EMPTY:
                    break;
                case HotbarSlotContentType.ITEM:
                    // The item is resolved against the current world, so it must already exist on
                    // the client.
                    data.Data = d.ReadYItemReference(new ObjectReadContext(ObjectSerializationFlags.None, g.World)).GetYItem(g.World);
                    break;
                case HotbarSlotContentType.CUBE_ANIMAL:
                case HotbarSlotContentType.CUBE_ENTITY:
                case HotbarSlotContentType.CUBE_VEHICLE:
                    data.Data = g.DB.GetEntity(new AssetID(d.ReadInt()));
                    data.Variant = d.ReadEntityVariantDescriptor();
                    break;
                // A recipe has the same byte layout as the entity cases but is looked up in the
                // recipe table.
                case HotbarSlotContentType.RECIPE:
                    data.Data = g.DB.GetRecipe(new AssetID(d.ReadInt()));
                    data.Variant = d.ReadEntityVariantDescriptor();
                    break;
                case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                    data.Data = g.DB.GetEntity(new AssetID(d.ReadInt())).ParentLink;
                    data.Variant = d.ReadEntityVariantDescriptor();
                    break;
                default:
                    CDebug.UnhandledCase(data.Type);
                    break;
            }
            Content = data;
            Index = d.ReadInt();
        }

        public HotbarSlotData Content { get; private set; }
        public int Index { get; private set; }
        public Player Player { get; private set; }
    }
}
