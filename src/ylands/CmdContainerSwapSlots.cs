/*
 * Swaps the contents of two slots of a container on the master, as a network command. Fire queues
 * it locally with the container's entity id and both slot indexes. Write and Read put the id and
 * the two ints on the packet in the same order. ExecuteMaster checks the container and its user,
 * writes each item into the other slot through WuContainerSlotChange, and answers with a Response
 * carrying an RC code.
 */
using UnityEngine;
using UdpKit;

namespace ylands
{
	class CmdContainerSwapSlots : ControlCommandBase<CmdContainerSwapSlots>
	{
		public enum RC
		{
			INTERNAL_ERROR = -1,
			OK = 0,
			INVALID_TARGET = 1
		}

		public Yuid ContainerId;
		public int Slot1;
		public int Slot2;

		public static void Fire (ContainerModule module, int slot1, int slot2)
		{
			EnqueueLocal (new CmdContainerSwapSlots () {
				ContainerId = module.Entity.Uid,
				Slot1 = slot1,
				Slot2 = slot2,
			});
		}

		public override void Read (UdpPacket packet)
		{
			base.Read (packet);
			ContainerId = packet.ReadYuid ();
			Slot1 = packet.ReadInt ();
			Slot2 = packet.ReadInt ();
		}

		public override void Write (UdpPacket packet)
		{
			base.Write (packet);
			packet.WriteYuid (ContainerId);
			packet.WriteInt (Slot1);
			packet.WriteInt (Slot2);
		}

		public override void ExecuteMaster (Player player)
		{
			RC rc;

			try {
				var entity = g.World.GetEntity (ContainerId);
				var container = entity?.GetModule<ContainerModule> ();

				// Only the player who currently has the container open may swap, unless the
				// scenario editor is active; a missing entity or module also gives INVALID_TARGET.
				if (container == null || (!ReferenceEquals (container.CurrentUser, player) && !g.IsScenarioEditorMode)) {
					rc = RC.INVALID_TARGET;
					goto sendResponse;
				}

				// swap
				var contents = container.Content;
				// Equal slots, such as two empty slots or Slot1 equal to Slot2, are left as they
				// are and still answer OK.
				if (contents [Slot1] != contents [Slot2]) {
					// Both items are read before either Fire, because the first Fire overwrites
					// Slot2 and reading it afterwards would return i1.
					var i1 = contents [Slot1];
					var i2 = contents [Slot2];

					WuContainerSlotChange.Fire (container, Slot2, i1);
					WuContainerSlotChange.Fire (container, Slot1, i2);
				}

				rc = RC.OK;
			} catch (System.Exception e) {
				Debug.LogError (ComposeExecutionErrorReport (this, e));
				rc = RC.INTERNAL_ERROR;
			}

			sendResponse:
			Response.Fire (this, rc);
		}

		class Response : CommandResponseBase<Response, CmdContainerSwapSlots, RC>
		{
		}
	}
}
