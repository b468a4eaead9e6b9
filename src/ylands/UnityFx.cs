namespace ylands
{
    /// <summary>
    /// Engine-side display facts.
    /// </summary>
    public static class UnityFx
    {
        /// <summary>
        /// The game has no VR display mode, so this is always false.
        /// </summary>
        public static bool IsInVrMode()
        {
            return false;
        }
    }
}
