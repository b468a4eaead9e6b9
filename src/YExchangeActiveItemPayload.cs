/*
 * Holds a target item prototype and swaps the player's active hotbar item for one unit of it.
 * ChangeWorldState acts only when the active slot holds an item. An item flagged as an immutable
 * catalog reference stays, and the swap then needs one free inventory slot. Any other held item is
 * removed from the world. The new item is then added and set into the same hotbar slot.
 */
using System;
using ylands;
using ylands.persistence;

[DataVersion(0)]
public struct YExchangeActiveItemPayload : IEquatable<YExchangeActiveItemPayload> {
	[SerializeAsReference] [ReferenceEditor] public ItemPrototype ItemToChange;
	public override bool Equals(object obj) {
		if (obj is YExchangeActiveItemPayload) {
			return this.Equals((YExchangeActiveItemPayload)obj);
		}
		return false;
	}
	
	public bool Equals(YExchangeActiveItemPayload other) {
		// Equality and the hash code both use only the prototype ID.
		return (this.ItemToChange.ID == other.ItemToChange.ID);  
	}

	public override int GetHashCode() {
		return (int)this.ItemToChange.ID;
	}
}

[ActionPayloadType(typeof(YExchangeActiveItemPayload))]
public class YExchangeActiveItem : YAction {
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.ENTITY;
		}
	}
	
	public override void ChangeWorldState(ActionExecution ae) {
		YExchangeActiveItemPayload payload = (YExchangeActiveItemPayload)ae.Action.Payload;
		HotbarSlotData hotbarSlotData = ae.Player.GetActiveHotbarSlot();
		if (hotbarSlotData.Type == HotbarSlotContentType.ITEM) {
			Item item = hotbarSlotData.Item;
			if ((item.Flags & ItemFlags.ImmutableCatalogReference) != ItemFlags.None) {
				if (!ae.Player.Inventory.HasAtLeastXFreeSlots(1)) {
					return;
				}
			} else {
				item.Object.RemoveFromWorld();
			}
			Item newItem = ae.Player.AddItem(payload.ItemToChange, 1, InventoryChangeCause.CRAFT, false);
			CmdHotbarSet.Apply(ae.Player, new HotbarSlotData(newItem), ae.Player.GetActiveHotbarSlotIndex(), false);
		}
	}
}
