namespace ylands
{
    /// <summary>
    /// Empty input source that forces cursor lock is set to force-unlock.
    /// </summary>
    class NullInputSink : CSystemComponentBase<NullInputSink>, InputSink
    {
        /// <summary>
        /// This sink owns no cursor of its own and only reports whether the game mode manager is
        /// forcing the cursor.
        /// </summary>
        bool InputSink.HasCursor
        {
            get
            {
                return CGameModeManager.Instance.IsCursorForced();
            }
        }

        /// <summary>
        /// Returning false consumes nothing, so every input passes on to the next handler.
        /// </summary>
        bool InputSink.ProcessInput(FrameInput input)
        {
            return false;
        }

        void InputSink.OnFocusChange(InputSinkFocusChange change)
        {
        }
    }
}
