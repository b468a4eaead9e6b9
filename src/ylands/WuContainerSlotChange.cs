/*
 * Sets one container slot and broadcasts the change as a world update. Fire applies it at once,
 * then dispatches an update carrying the old and new items, the entity id and the new item id.
 * Only the item id and slot index are added to the base serialization. A client resolving the
 * update looks up the entity and item again, applies the same change and notifies local listeners.
 */
using UnityEngine;
using System;

namespace ylands
{
	public class WuContainerSlotChange : EntityScopedWorldUpdateBase
	{
		public static void Fire(ContainerModule module, int slotIndex, Item content) {
			Item oldContent = Apply (module, slotIndex, content);
			Dispatch (new WuContainerSlotChange {
				Container = module,
				OldContent = oldContent,
				NewContent = content,
				SlotIndex = slotIndex,

				_entityId = module.Entity.Uid,
				_itemId = content != null ? content.Uid : Yuid.Empty,
			});
		}

		/// <summary>
		/// Clears the old item's storage before replacing it, then stores the new item in the
		/// container's entity and despawns it; returns the replaced item, which may be null.
		/// </summary>
		public static Item Apply(ContainerModule module, int slotIndex, Item content) {
			Item oldContent = module.Content [slotIndex];
			if (oldContent != null) {
				oldContent.Entity._storage = null;
			}
			module.Content [slotIndex] = content;
			if (content != null) {
				g.StoreAndDespawnStaticEntity(content.Object, module.Entity, false);
			}

			return oldContent;
		}

		public ContainerModule Container { get; private set; }
		public Item OldContent { get; private set; }
		public Item NewContent { get; private set; }
		public int SlotIndex { get; private set; }

		Yuid _itemId;

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    base.DoSerialize(s);
		    s.Write(_itemId);
		    s.Write(SlotIndex);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    base.DoDeserialize(d);
		    _itemId = new Yuid(d.ReadUInt());
		    SlotIndex = d.ReadInt();
		}

		public override bool UpdateClientState (ClientGameState state)
		{
			var world = g.World;
			// An empty id means the slot is being cleared.
			NewContent = _itemId.IsEmpty ? null : world.GetItem (_itemId);
			var container = g.World.GetEntity (_entityId);
			Container = container != null ? container.GetModule<ContainerModule>() : null;

			// A valid id that no longer resolves, or a missing container, is logged and the update
			// is not applied.
			if ((NewContent == null && _itemId.IsValid) || Container == null) {
				UnityEngine.Debug.LogErrorFormat (
					"Unable to resolve WuContainerSetSlot item={0} entity={1}",
					_itemId, _entityId);
				return false;
			}

			OldContent = Apply (Container, SlotIndex, NewContent);

			NotifyLocalListeners (state);
			return false;
		}
	}
}
