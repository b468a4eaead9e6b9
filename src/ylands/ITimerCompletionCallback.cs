namespace ylands
{
    /// <summary>
    /// Action that executes upon completion of timer component.
    /// </summary>
    public interface ITimerCompletionCallback : IBinarySerializable
    {
        /// <summary>
        /// Will execute the completion callback
        /// </summary>
        /// <param name="payload">Payload otherwise unused.</param>
        void Execute(int payload);
    }
}
