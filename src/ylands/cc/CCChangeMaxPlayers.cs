/*
 * Admin command that sets the server's maximum concurrent player count from a single whole number.
 */
using ylands.mp;

namespace ylands.cc
{
    [PublicCommand]
    internal class CCChangeMaxPlayers : WorldChangeConsoleCommand
    {
        private CCChangeMaxPlayers()
            : base("maxplayers", "changes the maximum number of players on the server", 100f)
        {
        }
        /// <summary>
        /// Input must be the whole number alone; anything else, or a value below one, is rejected with a warning.
        /// </summary>
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            int currentMaxPlayers = g.GameState.Settings.mMaxConcurrentPlayers;
            int newMaxPlayers;
            if (!int.TryParse(context.Input, out newMaxPlayers) || newMaxPlayers < 1)
            {
                context.WarningMessage("Max players must be a positive whole number.");
                return;
            }
            // Only a real change writes the setting, flags host info dirty and reports back.
            // Entering the current value does nothing and prints no message.
            if (newMaxPlayers != currentMaxPlayers)
            {
                g.GameState.Settings.mMaxConcurrentPlayers = newMaxPlayers;
                GameVisibility.Instance.FlagHostInfoDirty();
                context.WarningMessage("Max players changed to " + newMaxPlayers + ".");
            }
        }
    }
}
