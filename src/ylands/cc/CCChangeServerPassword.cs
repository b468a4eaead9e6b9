/*
 * Admin command that replaces the server password with the whole argument text, spaces included.
 */
using ylands.mp;

namespace ylands.cc
{
    [PublicCommand]
    internal class CCChangeServerPassword : WorldChangeConsoleCommand
    {
        private CCChangeServerPassword()
            : base("password", "changes the password of the server", 100f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            string mMpPassword = g.GameState.Settings.mMpPassword;
            g.GameState.Settings.mMpPassword = context.Input;
            // The old value is compared with the new one, so host info is flagged dirty and a
            // message is given only when the password actually changed.
            if (mMpPassword != g.GameState.Settings.mMpPassword)
            {
                GameVisibility.Instance.FlagHostInfoDirty();
                context.WarningMessage("Password changed.");
            }
        }
    }
}
