/*
 * Holds three integer taming settings as a struct tagged with data version 0.
 */
namespace ylands
{
	[DataVersion(0)]
	public struct DomesticationBehaviour
	{
		public int MinimalLevelToTame;

		public int WildTill;

		public int BaseFoodDomesticationModifier;
	}
}
