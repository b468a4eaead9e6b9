/*
 * Returns a player's privilege level, giving the master's own player a fixed constant.
 */
namespace ylands
{
	public static class PlayerPrivilege {
		public const float MASTER_PLAYER_PRIVILEDGE = 100;

		public static float Get(Player player) {
			if (g.IsMaster && player == g.Player) {
				return MASTER_PLAYER_PRIVILEDGE;
			} else {
				return player._InternalPrivilegeAccessLevel;
			}
		}
	}
}
