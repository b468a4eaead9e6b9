/*
 * Command that lists every player in g.World._players, one line each with name, uid and privilege,
 * all sent as a single system message.
 */
using System.Linq;
using System.Text;
using ylands;
namespace ylands.cc
{
	internal class CDumpPlayerStats : WorldChangeConsoleCommand
	{
		private CDumpPlayerStats()
			: base("dumpplayers", "show player stats", 5f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			StringBuilder stringBuilder = new StringBuilder();
            foreach (Player player in g.World._players.Values)
            {
                // An empty player table gives an empty message.
                stringBuilder.Append(player.Name).Append(":  uid=").Append(player.Uid.Value).Append(", privilege=").Append((int)PlayerPrivilege.Get(player)).AppendLine();
			}
			context.SystemMessage(stringBuilder.ToString());
		}
		public void PrintUsage(ConsoleCommand.ExecutionContext context)
		{
			context.WarningMessage("usage: /gpp privilidge_access_level");
		}
	}
}
