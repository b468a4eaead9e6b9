/*
 * Moves an item the player has equipped into a given container slot and equips whatever that slot
 * held in its place. Fire records the container id, item id and slot; Write and Read carry them in
 * that order. ExecuteMaster validates the item, container, slot and user, checks that the item
 * really is equipped and held by the player, then fires a container slot change and an equipment
 * change, and answers with an RC through Response.
 */
using UnityEngine;
using System;

namespace ylands
{
	class CmdContainerUnequipAndDeposit : ControlCommandBase<CmdContainerUnequipAndDeposit>
	{
		public enum RC
		{
			INTERNAL_ERROR = -1,
			OK = 0,
			INVALID_TARGET = 1,
			ITEM_DOES_NOT_FIT_IN_SLOT = 2
		}

		public Yuid ContainerId;
		public Yuid ItemId;
		public int ContainerSlot;

		public static void Fire (ContainerModule container, Item item, int slotIndex)
		{
			EnqueueLocal (new CmdContainerUnequipAndDeposit () {
				ContainerId = container.Entity.Uid,
				ItemId = item.Uid,
				ContainerSlot = slotIndex,
			});
		}

		public override void Read (UdpKit.UdpPacket packet)
		{
			base.Read (packet);

			ContainerId = packet.ReadYuid ();
			ItemId = packet.ReadYuid ();
			ContainerSlot = packet.ReadInt ();
		}

		public override void Write (UdpKit.UdpPacket packet)
		{
			base.Write (packet);

			packet.WriteYuid (ContainerId);
			packet.WriteYuid (ItemId);
			packet.WriteInt (ContainerSlot);
		}

		public override void ExecuteMaster (Player player)
		{
			RC rc;

			try {
				Item item = g.World.GetItem (ItemId);

				Entity entity = g.World.GetEntity (ContainerId);
				ContainerModule container = entity?.GetModule<ContainerModule> ();

				// ContainerSlot must be below Content.Capacity, and the player must be the current
				// user unless the scenario editor is active.
				if (item == null || container == null || ContainerSlot >= container.Content.Capacity ||
						(!ReferenceEquals (container.CurrentUser, player) && !g.IsScenarioEditorMode)) {
					rc = RC.INVALID_TARGET;
					goto sendResponse;
				}

				EquipmentSlot slot = item.Prototype.EquipSlot;

				// An item with no equip slot, or one that is not the item currently equipped in
				// that slot, is refused with INTERNAL_ERROR rather than INVALID_TARGET.
				if (slot == EquipmentSlot.INVALID || !ReferenceEquals (player.GetEquippedItem (slot), item)) {
					rc = RC.INTERNAL_ERROR;
					goto sendResponse;
				}

				// The item's storage must be the player itself.
				if (!ReferenceEquals (item.Object.Storage, player)) {
					rc = RC.INTERNAL_ERROR;
					goto sendResponse;
				}

				Item oldItem = container.Content [ContainerSlot];

				// An occupied target slot is accepted only when its item fits the same equipment
				// slot, because that item is equipped in exchange; an empty target slot leaves the
				// equipment slot empty, since oldItem is null.
				if (oldItem != null && oldItem.Prototype.EquipSlot != slot) {
					rc = RC.ITEM_DOES_NOT_FIT_IN_SLOT;
					goto sendResponse;
				}

				// we do not need WuInventoryRemove for the item that is going to the
				// container bacause its count is unchanged
				WuContainerSlotChange.Fire (container, ContainerSlot, item);
				// oldItem was read before the slot change replaced it, and Apply has already
				// cleared its storage; it now goes into the player's equipment slot.
				WuEquipmentChange.Fire (player, slot, oldItem);
				rc = RC.OK;
			} catch (System.Exception e) {
				Debug.LogError (ComposeExecutionErrorReport (this, e));
				rc = RC.INTERNAL_ERROR;
			}

			sendResponse:
			Response.Fire (this, rc);
		}

		class Response : CommandResponseBase<Response, CmdContainerUnequipAndDeposit, RC>
		{
		}
	}
}
