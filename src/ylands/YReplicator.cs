/*
 * Keeps a replicator's five blueprint slots and its active slot index as entity properties.
 * Active-slot changes from slot cycling go through CmdChangeActiveSlot, which is queued locally,
 * predicted on the client and applied on the master before a response is sent. Serialization
 * writes the active slot, the slot count and every blueprint uid; the legacy reader handles
 * formats with three or five slots. Removing the entity from the world unregisters any runtime
 * blueprints still in its slots.
 */
using ylands.persistence;
using UdpKit;

namespace ylands {
	public class YReplicator : PermanentModuleBase {
		public const int SlotCount = 5;

		private const int BinaryFormatVersion = 0;

		[RequiresPrototypeFacets(typeof(ItemPrototype))]
		public class Prototype : EntityPrototypeFacet {
			public override void SetupInstance(Entity instance) {
				YReplicator module = new YReplicator();
				instance.AddModuleUnchecked(module);
			}

			/// <summary>
			/// Reserves seven properties: _BEGIN = 0, ActiveSlot = 1 and blueprint slots 2 to 6.
			/// </summary>
			public override int ReservedPropertyCount
			{
				get { return (int) Properties._COUNT; }
			}
		}

		private enum Properties {
			_BEGIN = 0,
			ActiveSlot,
			BluePrintSlotBegin,
			BluePrintSlotEnd = BluePrintSlotBegin + SlotCount,
			_END = BluePrintSlotEnd,
			_COUNT = (_END - _BEGIN)
		}

		public YReplicator() {
		}

		public Entity ModuleOwner
		{
			get { return Entity; }
		}

		public override void OnAttach(Entity parent, ref int propertyBufferOffset) {
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
		}

		/// <summary>
		/// For each slot, looks up its blueprint in the world and unregisters it if one is found.
		/// </summary>
		public override void OnRemovedFromWorld() {
			for (int i = 0; i < SlotCount; i++) {
				var uid = GetBlueprintSlot(i);
				var r = Entity.World.GetBlueprint(uid);
				if (r != null) {
					World._unregisterRuntimeBlueprint(r);
				}
			}
		}

		public StructureBlueprint ActiveBlueprint
		{
			get
			{
				// An invalid uid in the active slot yields null without any world lookup.
				var uid = GetBlueprintSlot(ActiveSlot);
				if (uid.IsValid) {
					return World.GetBlueprint(uid);
				}
				return null;
			}
		}

		public int ActiveSlot {
			get { return (int)GetProperty((int)Properties.ActiveSlot); }
			set { SetProperty((int)Properties.ActiveSlot, value); }
		}

		public void SetBlueprintSlot(Yuid blueprintUid, int slotId) {
			// The uid is stored as a float property and read back through a uint cast in
			// GetBlueprintSlot.
			SetProperty((int)Properties.BluePrintSlotBegin + slotId, (float) blueprintUid.Value);
		}

		public Yuid GetBlueprintSlot(int slotId) {
			return new Yuid((uint)GetProperty((int)Properties.BluePrintSlotBegin + slotId));
		}

		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context) {
			s.Write(ActiveSlot);

			s.Write(SlotCount);
			for (int i = 0; i < SlotCount; ++i) {
				// Uids are written as int and read back as uint, so the bit pattern is unchanged.
				s.Write((int)GetBlueprintSlot(i).Value);
			}
		}

		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion) {
			ActiveSlot = s.ReadInt();

			for (int i = 0; i < SlotCount; ++i) {
				// All slots are cleared first so slots past the stored count end up empty.
				SetBlueprintSlot(Yuid.Empty, i);
			}
			int blueprintSlotCount = s.ReadInt();
			for (int i = 0; i < blueprintSlotCount; ++i) {
				SetBlueprintSlot(new Yuid((uint)s.ReadInt()), i);
			}
		}

		internal void ChangeToNextSlot() {
			// Wraps forward, so slot 4 goes to 0.
			int nextSlot = (ActiveSlot + 1) % SlotCount;
			CmdChangeActiveSlot.Fire((byte)nextSlot, ModuleOwner.Uid);
		}

		internal void ChangeToPreviousSlot()
		{
			// Adding SlotCount before the modulo keeps the result non-negative, so slot 0 goes to
			// 4.
			int nextSlot = (ActiveSlot + SlotCount - 1) % SlotCount;
			CmdChangeActiveSlot.Fire((byte)nextSlot, ModuleOwner.Uid);
		}

		/// <summary>
		/// Walks backward up to five steps, starting from the slot before the active one and ending
		/// on the active slot itself; with slot 2 active it checks 1, 0, 4, 3, 2. The first slot
		/// with a blueprint is sent through the command and also set locally. It returns false if
		/// every slot is empty.
		/// </summary>
		internal bool SwitchToFullSlot() {
			var nextBlueprint = (StructureBlueprint)null;
			int nextSlot = ActiveSlot;
			for (int i = 0; i < SlotCount; i++)
			{
				nextSlot = (nextSlot - 1 + SlotCount) % SlotCount;
				nextBlueprint = World.GetBlueprint(GetBlueprintSlot(nextSlot));
				if (nextBlueprint != null) {
					break;
				}
			}
				
			if (nextBlueprint != null) {
				CmdChangeActiveSlot.Fire((byte) nextSlot, ModuleOwner.Uid);
				ActiveSlot = nextSlot;
				return true;
			}

			return false;
		}

		public static void DeserializeReplicatorLegacy(Entity a, BinaryDeserializer bu, ObjectReadContext context) {
			Item.DeserializeItemLegacy(a, bu, context);

			if (context.FormatVersion >= 19) {
				YReplicator replicator = a.GetOrAddModule<YReplicator>();
				// Legacy data stores the active slot as a float.
				replicator.ActiveSlot = (int)bu.ReadFloat();
				// Formats before 24 have three blueprint slots; slots 3 and 4 stay empty.
				int blueprintSlotCount = context.FormatVersion >= 24 ? YReplicator.SlotCount : 3;

				for (int i = 0; i < YReplicator.SlotCount; ++i) {
					replicator.SetBlueprintSlot(Yuid.Empty, i);
				}
				for (int i = 0; i < blueprintSlotCount; ++i) {
					replicator.SetBlueprintSlot(new Yuid((uint)bu.ReadInt()), i);
				}
			}
		}

		public class CmdChangeActiveSlot: ControlCommandBase<CmdChangeActiveSlot>
		{
			public static void Fire(byte activeSlot, Yuid replicator)
			{
				var cmd = new CmdChangeActiveSlot() {
					ActiveSlot = activeSlot,
					Uid = replicator,
				};
				// Fire only queues the command locally; the master and the client prediction apply
				// it through ChangeState.
				IControlCommand.EnqueueLocal(cmd);
			}

			public byte ActiveSlot { get; private set; }
			public Yuid Uid { get; private set; }

			/// <summary>
			/// Read must follow the order used by Write: base fields, then the slot byte, then the
			/// uid as a uint.
			/// </summary>
			public override void Read(UdpPacket packet) {
				base.Read(packet);
				ActiveSlot = packet.ReadByte();
				Uid = new Yuid(packet.ReadUInt());
			}

			public override void Write(UdpPacket packet) {
				base.Write(packet);
				packet.WriteByte(ActiveSlot);
				packet.WriteUInt(Uid.Value);
			}

			/// <summary>
			/// The master applies the change and then sends an empty response; the client applies
			/// the same change as a prediction.
			/// </summary>
			public override void ExecuteMaster(Player player) {
				ChangeState();
				Response.Fire(this);
			}

			public override void PredictClient(Player player) {
				ChangeState();
			}

			void ChangeState() {
				// Out-of-range slots, unknown entities and entities without a YReplicator are
				// ignored silently.
				if (ActiveSlot >= SlotCount) {
					return;
				}
				var entity = g.World.GetObject(Uid);
				if (entity == null) {
					return;
				}
				var module = entity.GetModule<YReplicator>();
				if (module == null) {
					return;
				}

				module.ActiveSlot = ActiveSlot;
			}

			class Response : EmptyResponseBase<CmdChangeActiveSlot.Response, CmdChangeActiveSlot>
			{
			}
		}
	}
}
