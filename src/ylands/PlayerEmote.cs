namespace ylands
{
    /// <summary>
    /// Emote codes
    /// </summary>
    /// <remarks>
    /// Do not reorder, serialized as uint8.
    /// </remarks>
    public enum PlayerEmote
    {
        /// <summary>
        /// Values are stored as uint8, so only append new emotes before _END.
        /// </summary>
        _BEGIN=0,

        DANCE_GANGNAM=_BEGIN,
        DANCE_MACARENA,
        DANCE_MOONWALK,
        FACEPALM,
        THREATEN,
        WAVE,

        _END,
        _COUNT=_END-_BEGIN
    }
}
