/*
 * Maps equipment slots to visual slots through a table built once in the static constructor and
 * indexed by the slot's integer value; entries not set explicitly stay INVALID.
 */
namespace ylands
{
	public static class EquipmentSlotUtility {
		private static readonly VisualSlot[] _slots;

		static EquipmentSlotUtility() {
			_slots = new VisualSlot[EnumInfo<EquipmentSlot>.Count];

			for (int i = 0; i < EnumInfo<EquipmentSlot>.Count; i++) {
				_slots[i] = VisualSlot.INVALID;
			}

			_slots[(int)EquipmentSlot.BODY] = VisualSlot.BODY;
			_slots[(int)EquipmentSlot.HEAD] = VisualSlot.HEAD;
			_slots[(int)EquipmentSlot.LEGS] = VisualSlot.LEGS;
			_slots[(int)EquipmentSlot.FEET] = VisualSlot.FEET;
			_slots[(int)EquipmentSlot.BACK] = VisualSlot.BACK;
			_slots[(int)EquipmentSlot.HAND_INTERNAL] = VisualSlot.INVALID;
		}

		public static VisualSlot ToVisualSlot(this EquipmentSlot slot) {
			// Keeps the index inside the table, e.g. INVALID or _COUNT return VisualSlot.INVALID
			// without touching _slots.
			if (slot > EquipmentSlot.INVALID && slot < EquipmentSlot._COUNT) {
				return _slots[(int)slot];
			} else {
				return VisualSlot.INVALID;
			}
		}

		public static EquipmentSlot ToEquipmentSlot(this VisualSlot slot) {
			// No table lookup: the result is the equipment slot with the same underlying value.
			return (EquipmentSlot)slot;
		}

		public static bool IsValidSlot(this EquipmentSlot slot) {
			return slot > EquipmentSlot.INVALID && slot < EquipmentSlot._COUNT;
		}
	}
}
