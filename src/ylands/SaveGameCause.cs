namespace ylands
{
    /// <summary>
    /// For what reason is a GameLogic.SaveGame call
    /// </summary>
    public enum SaveGameCause
    {
        /// <summary>
        /// Reason passed with a save call.
        /// </summary>
        PeriodicAutosave,
        AutoOnExit,
        AutoOnStart,
        AutoOnDeath,
        Manual
    }
}
