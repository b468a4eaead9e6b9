namespace Base.Io.Api
{
	/// <summary>
	/// Base of the requests sent to the game server's API.
	/// </summary>
	public abstract class ReqData
	{
	}
}
