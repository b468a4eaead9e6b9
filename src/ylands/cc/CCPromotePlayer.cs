/*
 * Admin command that raises a named player's privilege to 100 and records them in admins.txt in
 * the root save folder. It uses the "Name (SelrovelID)" form that demote removes.
 */
using ylands.persistence;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace ylands.cc
{
    [PublicCommand]
    internal class CCPromotePlayer : WorldChangeConsoleCommand
    {
        private CCPromotePlayer()
            : base("promote", "promotes a player to admin status", 100f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            // The name match ignores case; an unknown name leaves Value null and only warns.
            Player player = (from x in g.GameState.Players
                                 where x.Value.NameTr.ToLower() == context.Input.ToLower()
                                 select x).FirstOrDefault<KeyValuePair<Yuid, Player>>().Value;
            if (player != null)
            {
                context.WarningMessage("Player " + player.NameTr + " has been promoted to admin.");
                // The level is set before the file write, so it has already changed if appending
                // throws.
                player.SetPrivilegeAccessLevel(100f);
                string path = YSaveManager.RootSaveFolder + "/admins.txt";
                // Appends one "Name (SelrovelID)" line per call, so promoting the same player
                // twice writes two lines.
                File.AppendAllText(path, player.NameTr + " (" + player.SelrovelID + ")" + System.Environment.NewLine);
                return;
            }
            context.WarningMessage("Player " + context.Input + " does not exist.");
        }
    }
}
