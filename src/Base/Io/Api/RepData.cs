namespace Base.Io.Api
{
	/// <summary>
	/// Base of the replies of the game server's API.
	/// </summary>
	public abstract class RepData
	{
	}
}
