/*
 * Serializable base that decides which players may instigate an event.
 */
namespace ylands.scripts
{
    public abstract class EditEventPlayerSender : NotSealedClassSeriazable<EditEventPlayerSender>
    {
        public abstract bool TestPlayer(Player player);
    }
}
