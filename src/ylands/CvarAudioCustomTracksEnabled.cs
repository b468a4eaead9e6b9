namespace ylands
{
    /// <summary>
    /// Registers the boolean cvar audio.music.customEnabled with default false.
    /// </summary>
    public class CvarAudioCustomTracksEnabled : CvarBase<bool, CvarAudioCustomTracksEnabled>
    {
        static CvarAudioCustomTracksEnabled()
        {
            Setup("audio.music.customEnabled", false, true);
        }
    };
}
