/*
 * Editor-visible slots run from _BEGIN (1) up to, but not including, _END (7); HAND_INTERNAL (0)
 * and INVALID fall outside that range.
 */
namespace ylands
{
	public enum EquipmentSlot
	{
		[Editor(Name = " ")]
		INVALID = -1,

		[HideInEditor]
		HAND_INTERNAL = 0,

		BODY = 1,

		HEAD = 2,

		LEGS = 3,

		FEET = 4,

		BACK = 5,

		ACCESSORY = 6,

		[HideInEditor]
		_COUNT = 7,

		[HideInEditor]
		_BEGIN = BODY,

		[HideInEditor]
		_END = _COUNT
	}
}
