namespace ylands
{
    /// <summary>
    /// Registers the float cvar audio.music.volume with default 0.65.
    /// </summary>
    public class CvarAudioMusicVolume : CvarBase<float, CvarAudioMusicVolume>
    {
        static CvarAudioMusicVolume()
        {
            Setup("audio.music.volume", 0.65f, true);
        }
    };
}
