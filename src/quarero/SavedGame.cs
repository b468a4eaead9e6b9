namespace quarero
{
	/// <summary>
	/// Helper class to store information about a saved game.
	/// </summary>
	public class SavedGame
	{
		public string Name { get; set; }
		public Scenario Scenario { get; set; }
	}
}
