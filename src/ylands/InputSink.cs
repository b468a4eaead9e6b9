namespace ylands
{
    /// <summary>
    /// Gives access to an input channel(s) that can process them.
    /// </summary>
    public interface InputSink
    {
        /// <summary>
        /// Processes the input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>True to indicate input was consumed, false to pass on further</returns>
        bool ProcessInput(FrameInput input);

        /// <summary>
        /// Gets a value indicating whether this <see cref="InputSink"/> has cursor.
        /// </summary>
        bool HasCursor { get; }

        /// <summary>
        /// Called when input focus changes.
        /// </summary>
        /// <param name="change">The change.</param>
        void OnFocusChange(InputSinkFocusChange change);
    }

    /// <summary>
    /// Input sink focus change types.
    /// </summary>
    public enum InputSinkFocusChange
    {
        /// <summary>
        /// The focus gained
        /// </summary>
        GAINED,
        /// <summary>
        /// The focus lost
        /// </summary>
        LOST
    }

}
