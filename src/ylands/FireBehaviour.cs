/*
 * A fear flag plus a float distance, as a struct tagged with data version 0.
 */
namespace ylands
{
	[DataVersion(0)]
	public struct FireBehaviour
	{
		public bool IsAfraidOfFire;

		public float FireDistanceFear;
	}
}
