namespace ylands
{
	/// <summary>
	/// Phases in game's lifecycle.
	/// </summary>
	public enum GameLifecyclePhase
	{
		/// <summary>
		/// The game mode is not loaded yet.
		/// </summary>
		None,

		/// <summary>
		/// The game mode is still loading.
		/// </summary>
		Loading,

		/// <summary>
		/// The game mode is getting ready 
		/// </summary>
		Running,

		/// <summary>
		/// The game mode is preparing to get disposed
		/// keepState cleanup should be implemented here / OnEditorSessionEnd will be raised if the game is in editor mode
		/// </summary>
		SavingBeforeCleaningUp,

		/// <summary>
		/// The game mode is ending and disposed
		/// Clean up implementation for other states can be implemented here /OnGameModeEnd
		/// </summary>
		CleaningUp
	}
}
