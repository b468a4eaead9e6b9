namespace ylands
{
    public static class PlayerEmoteExts
    {
        /// <summary>
        /// The dances are the emotes that move the body, so a player who can't move can't start
        /// one.
        /// </summary>
        public static bool IsDance(this PlayerEmote emote)
        {
            return emote == PlayerEmote.DANCE_GANGNAM
                || emote == PlayerEmote.DANCE_MACARENA
                || emote == PlayerEmote.DANCE_MOONWALK;
        }
    }
}
