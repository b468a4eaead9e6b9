/*
 * Holds the speeds for the three named ship movement types and the animator parameter for each.
 */
using ylands.persistence;

namespace ylands
{
	[DataVersion(0)]
	public struct ShipMovementTypeValues
	{
		public float FullAhead;

		public float HalfAhead;

		public float Astern;

		public float GetSpeedValue(ShipMovementType mt)
		{
			switch (mt)
			{
			case ShipMovementType.FULL_AHEAD:
				return FullAhead;
			case ShipMovementType.HALF_AHEAD:
				return HalfAhead;
			case ShipMovementType.ASTERN:
				return Astern;
			default:
				// Any other movement type gets a small speed of 0.01 instead of a stored value.
				return 0.01f;
			}
		}

		public string GetAnimatorParamsValue(ShipMovementType mt)
		{
			switch (mt)
			{
			case ShipMovementType.FULL_AHEAD:
				return "Sail_Full";
			case ShipMovementType.HALF_AHEAD:
				return "Sail_Half";
			// ASTERN and any other type have no animator parameter and return an empty string.
			default:
				return string.Empty;
			}
		}
	}
}
