/*
 * Prints network round-trip times. A client shows its time to the server, and the server lists
 * each remote connection with player name and id.
 */
using UnityEngine;
using ylands;

namespace ylands.cc
{
	[PublicCommand]
	internal class CCListPings : ConsoleCommand
	{
		CCListPings()
			: base(
				"lp",
				"list pings")
		{
		}

		public override void Process(ExecutionContext context)
		{
			if (g.IsClient)
			{
				// PingNetwork is multiplied by 1000 and rounded for the ms label. For example,
				// 0.0456 prints as 46ms.
				context.SystemMessage("server roundtriptime {0}ms", Mathf.RoundToInt(BoltNetwork.server.PingNetwork * 1000));
			}
			else
			{
				foreach (var connection in mp.Server.Instance.Connections)
				{
					// The local connection is skipped, and a connection with no player shows
					// "N/A".
					if (!connection.IsLocal)
					{
						context.SystemMessage("{2} ({1}) roundtriptime {0}ms", 
							Mathf.RoundToInt(connection.Connection.PingNetwork * 1000),
							connection.SelrovelId,
							connection.Player != null ? connection.Player.Name : "N/A"
						);
					}
				}
			}
		}
	}
}
