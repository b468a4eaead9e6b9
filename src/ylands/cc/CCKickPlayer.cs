/*
 * Admin command that finds a player by display name, ignoring case, and disconnects their server
 * connection with the AdminKick cause.
 */
using System.Collections.Generic;
using System.Linq;
using ylands.mp;

namespace ylands.cc
{
    [PublicCommand]
    internal class CCKickPlayer : WorldChangeConsoleCommand
    {
        private CCKickPlayer()
            : base("kick", "kicks a player from the server", 100f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            // An unmatched name yields a default pair whose Value is null.
            Player player = (from x in g.GameState.Players
                             where x.Value.NameTr.ToLower() == context.Input.ToLower()
                             select x).FirstOrDefault<KeyValuePair<Yuid, Player>>().Value;
            if (player != null)
            {
                // FirstOrDefault yields null when no server connection has this player.
                ServerToClientConnection serverToClientConnection = Server.Instance.Connections.FirstOrDefault((ServerToClientConnection x) => x.Player == player);
                // A player known to the game state but with no connection is reported and left
                // alone.
                if (serverToClientConnection == null)
                {
                    context.WarningMessage("Player " + player.NameTr + " has no connection to kick.");
                    return;
                }
                context.WarningMessage("Player " + player.NameTr + " has been kicked.");
                // Unlike ban, nothing is written to a file.
                serverToClientConnection.Connection.Disconnect(new ConnectionTerminatedToken(ConnectionTerminationCause.AdminKick));
                return;
            }
            context.WarningMessage("Player " + context.Input + " does not exist.");
        }
    }
}
