/*
 * Two world time switches; both are false in a default struct.
 */
namespace ylands
{
    public struct WorldTime
    {
        public bool PauseGameTime;
        public bool FreezeAnimals;
    }
}
