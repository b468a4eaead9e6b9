namespace ylands
{
    /// <summary>
    /// Defines which mode should be used when loading the recently played game
    /// </summary>
    public enum RecentPlayType
    {
        /// <summary>
        /// Just play the scenario
        /// </summary>
        Play,

        /// <summary>
        /// Edit the scenario so call StartEditGame
        /// </summary>
        EditGame,

        /// <summary>
        /// Edit the scenario so call StartEditScenario
        /// </summary>
        EditScenario
    }
}
