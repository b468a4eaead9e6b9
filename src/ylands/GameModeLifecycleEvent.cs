namespace ylands
{
	public enum GameModeLifecycleEvent
	{
		// Asset resolution
		Start_RetrieveGameState,
		/// <summary>
		/// The members are implicitly sequential, so their order carries meaning.
		/// </summary>
		Start_RetrieveLocalPlayer,

		// Engine startup
		Start_OnWorldEngineStarted,
		Start_OnLocalPlayerAssigned,

		// Ready to run
		Start_BeginSimulation
	}
}
