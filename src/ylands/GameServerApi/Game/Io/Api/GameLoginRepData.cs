using Base.Io.Api;

namespace ylands.GameServerApi.Game.Io.Api
{
	/// <summary>
	/// Whether the account owns the game, and otherwise the trial time left in milliseconds.
	/// </summary>
	public class GameLoginRepData : RepData
	{
		public bool UserOwnsGame;
		public long RemainingTrialTime;
	}
}
