using UnityEngine;

namespace ylands
{
	/// <summary>
	/// The clock of the sea's waves. It runs on the world's real time, which the master sends to
	/// every client, so all peers see the same waves; movement instructions carry the time they
	/// were made at unless BypassMovementInstructionTime is set.
	/// </summary>
	public class WaterSimulationTime : CSingleton<WaterSimulationTime>
	{
		public bool BypassMovementInstructionTime;

		public float CurrentTime
		{
			get { return g.GameState != null && g.World != null ? g.World.RealTimeSeconds : Time.time; }
		}

		/// <summary>
		/// Sends the master's clock to the clients.
		/// </summary>
		public void SynchronizeWithClients()
		{
			var world = g.World;
			WuSyncGameTime.Fire(world.GameTimeSeconds, world.GameTimeScale, world.RealTimeSeconds);
		}

		void Awake()
		{
			SingletonInit(this);
		}

		void OnDestroy()
		{
			SingletonDestroy();
		}
	}
}
