using Base.Io.Api;

namespace ylands.GameServerApi.Game.Io.Api
{
	/// <summary>
	/// Logs the game in with the account's access token.
	/// </summary>
	public class GameLoginReqData : ReqData
	{
		public string AccessToken;
	}
}
