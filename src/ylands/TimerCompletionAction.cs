namespace ylands
{
    /// <summary>
    /// Kinds of action that TimerComponent performs upon completion.
    /// </summary>
    public enum TimerCompletionAction
    {
        /// <summary>
        /// Send event.
        /// </summary>
        SendEvent=0,

        /// <summary>
        /// Invokes generic callback.
        /// </summary>
        InvokeGenericCallback=1,
    }
}
