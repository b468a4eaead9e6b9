/*
 * Moves every item of a container into the issuing player's inventory on the master. Fire sends
 * only the container id, which Read and Write carry. ExecuteMaster checks that the player is the
 * container's current user, then walks the slots in order, emptying each one and merging its item
 * into the inventory, and answers with an RC through Response.
 */
using UnityEngine;

namespace ylands
{
	class CmdContainerTakeAll : ControlCommandBase<CmdContainerTakeAll>
	{
		public enum RC
		{
			INTERNAL_ERROR = -1,
			OK = 0,
			INVALID_TARGET = 1,
			NOT_ENOUGH_SLOTS_IN_INVENTORY = 2
		}

		public Yuid ContainerId;

		public static void Fire (ContainerModule container)
		{
			EnqueueLocal (new CmdContainerTakeAll () {
				ContainerId = container.Entity.Uid,
			});
		}

		public override void ExecuteMaster (Player player)
		{
			RC rc;

			try {
				var entity = g.World.GetEntity (ContainerId);
				var container = entity?.GetModule<ContainerModule> ();

				// There is no scenario editor exception here; only the current user may take all.
				if (container == null || !ReferenceEquals (container.CurrentUser, player)) {
					rc = RC.INVALID_TARGET;
					goto sendResponse;
				}

				var inventory = player.Inventory;

				// Slots are handled one at a time; when an item does not fit, the loop stops with
				// NOT_ENOUGH_SLOTS_IN_INVENTORY, and items moved from earlier slots stay in the
				// inventory.
				for (int i = 0; i < container.Content.Capacity; i++) {
					if (container.Content [i] == null) {
						continue;
					}

					var item = container.Content [i];

					if (inventory.HasSpaceFor (item.Prototype, item.Count, false)) {
						// proceed
						WuContainerSlotChange.Fire (container, i, null);

						// The container slot was emptied just above, so the container no longer
						// lists the item when the inventory takes it.
						const uint flags = 0x10002u;

						var inv_index = inventory.MergeOrAddUnchecked (item, (ItemCountChangeCause)flags);
						// Only a non-negative slot from MergeOrAddUnchecked is announced with
						// WuInventoryAdd; a negative result sends no add update.
						if (inv_index >= 0) {
							WuInventoryAdd.Fire (player, item, inv_index, InventoryChangeCause.LOOT_MANUAL);
						}
					} else {
						rc = RC.NOT_ENOUGH_SLOTS_IN_INVENTORY;
						goto sendResponse;
					}
				}

				rc = RC.OK;
			} catch (System.Exception e) {
				Debug.LogError (ComposeExecutionErrorReport (this, e));
				rc = RC.INTERNAL_ERROR;
			}

			sendResponse:
			Response.Fire (this, rc);
		}

		public override void Read (UdpKit.UdpPacket packet)
		{
			base.Read (packet);
			ContainerId = packet.ReadYuid ();
		}

		public override void Write (UdpKit.UdpPacket packet)
		{
			base.Write (packet);
			packet.WriteYuid (ContainerId);
		}

		class Response : CommandResponseBase<Response, CmdContainerTakeAll, RC>
		{
		}
	}
}
