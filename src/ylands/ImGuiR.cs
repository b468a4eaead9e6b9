namespace ylands
{
    /// <summary>
    /// The immediate-mode debug overlay that draws energy port markers and power indicators.
    /// </summary>
    public static class ImGuiR
    {
        /// <summary>
        /// Whether the overlay is collecting draw calls; it is off unless a debug view turns it on.
        /// </summary>
        public static bool Capture;

        public static bool IsCapture()
        {
            return Capture;
        }
    }
}
