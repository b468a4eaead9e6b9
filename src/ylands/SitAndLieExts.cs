/*
 * Classifies a player's posture. Sitting or lying on an object is judged by the type of the
 * player's Anchor, and sitting or lying on the ground by the type of its TemporaryState.
 */
namespace ylands
{
	// ReSharper disable once InconsistentNaming
	public static class SitAndLieExts
	{
		public static bool IsSitting(this Player player)
		{
			return IsSittingOnGround(player) || IsSittingOnObject(player);
		}
		
		public static bool IsLying(this Player player)
		{
			return IsLyingOnGround(player) || IsLyingOnObject(player);
		}

		public static bool IsSittingOnObject(this Player player)
		{
			return player.Anchor is SittableModule;
		}
		
		public static bool IsLyingOnObject(this Player player)
		{
			return player.Anchor is BedModule;
		}

		public static bool IsSittingOnGround(this Player player)
		{
			return player.TemporaryState is SittingPlayerState;
		}
		
		public static bool IsLyingOnGround(this Player player)
		{
			return player.TemporaryState is LyingPlayerState;
		}

		public static bool IsSittingOrLying(this Player player)
		{
			// Gives the same result as IsSitting(player) || IsLying(player).
			return IsSittingOnGround(player) || IsSittingOnObject(player) || IsLyingOnGround(player) || IsLyingOnObject(player);
		}
	}
}
