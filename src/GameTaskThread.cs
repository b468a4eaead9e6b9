/// <summary>
/// The TaskThread of the game thread, for task code that the game thread runs itself.
/// </summary>
public static class GameTaskThread
{
	public static readonly TaskThread Instance = new TaskThread();
}
