/*
 * Maps boat part kinds to text keys and tells whether a kind is unique. Uniqueness is read by
 * reflection from the UniquePart attribute on the enum field.
 */
using System;
using System.Reflection;

namespace ylands
{
	public static class BoatPartExtensions
	{
		public static string GetDescription(this BoatPrototype.Boat_Part value)
		{
			switch (value)
			{
			case BoatPrototype.Boat_Part.STEERING_WHEEL:
				return "ships.parts.steeringWheel";
			case BoatPrototype.Boat_Part.MAST:
				return "ships.parts.mast";
			case BoatPrototype.Boat_Part.WIND_INDICATOR:
				return "ships.parts.windIndicator";
			// ANCHOR_LEVER has no key and lands here, so it gets an empty string.
			default:
				return string.Empty;
			}
		}

		public static bool IsUnique(this BoatPrototype.Boat_Part value)
		{
			Type type = value.GetType();
			// Looks up the enum member's own field by its name, so attributes placed on that
			// member can be read.
			FieldInfo field = type.GetField(value.ToString());
			return field.HasAttribute<UniquePart>(false);
		}
	}
}
