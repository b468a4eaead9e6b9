using Base.Io.Api;

namespace ylands.GameServerApi.Game.Io.Api
{
	/// <summary>
	/// Reports that the trial is being played, so that the server counts the time.
	/// </summary>
	public class LogTimeInTrialModeReqData : ReqData
	{
		public string AccessToken;
	}
}
