/*
 * Admin command that looks up a player by display name, ignoring case, and bans them. A name with
 * no match only produces a warning.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ylands.mp;
using ylands.persistence;

namespace ylands.cc
{
	/// <summary>
	/// Disconnects the player and appends a "Name (SelrovelID)" line to banlist.txt; needs
	/// privilege 100.
	/// </summary>
	[PublicCommand]
	internal class CCBanPlayer : WorldChangeConsoleCommand
	{
		private CCBanPlayer()
			: base("ban", "bans a player from the server", 100f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
            // Players is iterated as key-value pairs. When nothing matches, FirstOrDefault returns
            // a default pair whose Value is null, and the check below relies on that.
            Player player = (from x in g.GameState.Players
                             where x.Value.NameTr.ToLower() == context.Input.ToLower()
                             select x).FirstOrDefault<KeyValuePair<Yuid, Player>>().Value;
			if (player != null)
			{
				context.WarningMessage("Player " + player.NameTr + " has been banned.");
				// Null if no connection belongs to this player.
				ServerToClientConnection serverToClientConnection = Server.Instance.Connections.FirstOrDefault((ServerToClientConnection x) => x.Player == player);
				if (serverToClientConnection != null)
				{
					serverToClientConnection.Connection.Disconnect(new ConnectionTerminatedToken(ConnectionTerminationCause.AdminKick));
				}
				// This is written whether or not a connection was found. AppendAllText creates the
				// file if it is missing, and each ban adds a new line even for a player who is
				// already listed.
				string path = YSaveManager.RootSaveFolder + "/banlist.txt";
				File.AppendAllText(path, player.NameTr + " (" + player.SelrovelID + ")" + System.Environment.NewLine);
				return;
			}
			context.WarningMessage("Player " + context.Input + " does not exist.");
		}
	}
}
