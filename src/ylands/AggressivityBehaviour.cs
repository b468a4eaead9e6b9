/*
 * Holds five integer aggressivity settings as a value struct tagged with data version 0.
 */
namespace ylands
		{
			[DataVersion(0)]
			public struct AggressivityBehaviour
			{
				public int InitialAggressivity;

				public int FoodAggressivityModifier;

				public int AttackedAggressivityModifier;

				public int HunterAggressivityModifier;

				public int AggressivityThreshold;
			}
		}
