using Base.Io.Api;

namespace ylands.GameServerApi.Game.Io.Api
{
	/// <summary>
	/// The trial time left in milliseconds.
	/// </summary>
	public class LogTimeInTrialModeRepData : RepData
	{
		public long RemainingTrialTime;
	}
}
