/*
 * Hosts a game with no local player: both local-player starter steps throw, and simulation start
 * first sets the game's network visibility to LAN and internet, then defers to the base start.
 */
using UnityEngine;
using System.Collections;

namespace ylands
{
	public class DedicatedServerMode : HostGamePlayMode
	{
		public DedicatedServerMode(YlandSaveData saveData)
			: base(saveData, null)
		{
		}

		protected override Player Starter_GetLocalPlayer(GameState state)
		{
			throw new System.InvalidOperationException("no local player on dedicated server");
		}

		protected override IEnumerator Starter_OnLocalPlayerAssignedCoro()
		{
			throw new System.InvalidOperationException("no local player on dedicated server");
		}

		protected override IEnumerator Starter_BeginSimumationCoro()
		{
			// Set before calling the base, so the simulation starts with the game already visible
			// on LAN and internet.
			g.GameState.Settings.mNetworkVisibility = NetworkGameVisibility.LAN_AND_INTERNET;
			return base.Starter_BeginSimumationCoro();
		}
	}
}
