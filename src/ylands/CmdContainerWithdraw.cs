/*
 * Takes one item out of a container into a chosen inventory slot. Fire records the container id,
 * item id and target inventory slot, which Read and Write carry in that order. ExecuteMaster
 * checks that the item is stored in that container and that the player is its current user. It
 * then either tops up a matching stack in the slot or makes the two items trade places between
 * container and inventory, and answers with an RC through Response.
 */
using System;
using UnityEngine;

namespace ylands 
{
	public class CmdContainerWithdraw : ControlCommandBase<CmdContainerWithdraw> {
		public enum RC
		{
			INTERNAL_ERROR = -1,
			OK = 0,
			INVALID_TARGET = 1
		}

		public Yuid ContainerId { get; private set; }
		public Yuid ItemId { get; private set; }
		public int InventorySlot { get; private set; }

		public static void Fire(ContainerModule container, Item item, int inventorySlot) {
			EnqueueLocal (new CmdContainerWithdraw () {
				ContainerId = container.Entity.Uid,
				ItemId = item.Uid,
				InventorySlot = inventorySlot,
			});
		}


		public override void Read(UdpKit.UdpPacket packet)
		{
			base.Read (packet);
			ContainerId = packet.ReadYuid ();
			ItemId = packet.ReadYuid ();
			InventorySlot = packet.ReadInt ();
		}

		public override void Write(UdpKit.UdpPacket packet)
		{
			base.Write (packet);
			packet.WriteYuid (ContainerId);
			packet.WriteYuid (ItemId);
			packet.WriteInt (InventorySlot);
		}

		public override void ExecuteMaster (Player player)
		{
			RC rc;

			try {
				Item item = g.World.GetItem (ItemId);

				Entity entity = g.World.GetEntity (ContainerId);
				ContainerModule container = entity?.GetModule<ContainerModule> ();

				// The item's storage must be this container's entity itself, and the player must
				// currently have the container open.
				if (item == null || container == null || !ReferenceEquals (item.Object.Storage, entity) ||
						!ReferenceEquals (container.CurrentUser, player)) {
					rc = RC.INVALID_TARGET;
					goto sendResponse;
				}

				int contentsIndex = container.Content.IndexOf (item);
				// Storage says the item is here but the content array does not list it; this
				// mismatch is logged and reported as INTERNAL_ERROR.
				if (contentsIndex == -1) {
					Debug.LogError ("item not in its container");
					rc = RC.INTERNAL_ERROR;
					goto sendResponse;
				}

				Item invItem = player.Inventory [InventorySlot];

				// A stack of the same prototype in the target slot means a merge: counts move, and
				// the item stays in the container with whatever is left.
				if (invItem != null && ReferenceEquals (item.Prototype, invItem.Prototype)) {
					// merge item into stack if possible
					int freeStack = Mathf.Max(0, invItem.Prototype.MaxStackCount - invItem.Count);
					int allocated = Math.Min (freeStack, item.Count);

					// Counts are changed directly; no slot change or inventory update is fired for
					// a merge.
					invItem.Count += allocated;
					item.Count -= allocated;

				} else {
					// move entire stack
					if (invItem != null) {
						// The occupying inventory item is removed from the inventory before it is
						// placed into the container.
						WuInventoryRemove.Fire (player, InventorySlot, InventoryChangeCause.CONTAINER_INTERACTION);
					}
					// The container slot the withdrawn item held gets the former inventory item,
					// or null if the slot was empty, so the two trade places.
					WuContainerSlotChange.Fire (container, contentsIndex, invItem);
					WuInventoryAdd.Fire (player, item, InventorySlot, InventoryChangeCause.CONTAINER_INTERACTION);
				}

				rc = RC.OK;
			} catch (Exception e) {
				Debug.LogError (ComposeExecutionErrorReport (this, e));
				rc = RC.INTERNAL_ERROR;
			}

			sendResponse:
			Response.Fire (this, rc);
		}

		class Response : CommandResponseBase<Response, CmdContainerWithdraw, RC>
		{
		}

	}
}
