/*
 * A single-flag struct, tagged with data version 0, holding CanHuntPlayer.
 */
namespace ylands
{
	[DataVersion(0)]
	public struct HuntingBehaviour
	{
		public bool CanHuntPlayer;
	}
}
