/*
 * Describes one player role of a scenario; a MaxPlayerCount of zero or below counts as unlimited.
 */
namespace ylands
{
    public class PlayerRole
    {
        public Suid Uid;
        public string Name;
        public string Description;
        public int MaxPlayerCount;
        public PlayerLoadoutPreset PlayerLoadout;

        public bool HasUnlimitedPlayerCount { get { return MaxPlayerCount <= 0; } }
    }
}
