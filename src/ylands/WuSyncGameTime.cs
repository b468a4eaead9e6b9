/*
 * World update carrying game time, time scale and real time: Fire builds and dispatches it, and on
 * the client UpdateClientState copies the values into the world and forces the game-time manager
 * to resync.
 */
using System.Collections.Generic; 
using ylands;
using args = System.Collections.Generic.Dictionary<object,object>;
using ylands.persistence;

namespace ylands {
public class WuSyncGameTime : WorldUpdate {

	public float GameSeconds { get; set; }
	public float GameTimeScale { get; set; }
	public float RealSeconds { get; set; }

	public WuSyncGameTime() {
	}
	
	public static void Fire(float elapsedSeconds, float scale, float realSeconds) {
		WuSyncGameTime cmd = new WuSyncGameTime();
		cmd.GameSeconds = elapsedSeconds;
		cmd.GameTimeScale = scale;
		cmd.RealSeconds = realSeconds;
		Dispatch(cmd);
	}
	
	public override bool UpdateClientState(ClientGameState state)
	{
		g.World.GameTimeSeconds = GameSeconds;
		g.World.GameTimeScale = GameTimeScale;
		g.World.RealTimeSeconds = RealSeconds;

		// The resync is skipped when no manager instance exists.
		if(CSingleton<CGameTimeManager>.Instance != null) {
			CSingleton<CGameTimeManager>.Instance._ClientForceSyncGameTime();
		}

		return false;
	}

	/// <summary>
	/// Reads the three floats in the same order DoSerialize writes them; changing one order without
	/// the other breaks the message.
	/// </summary>
	protected override void DoDeserialize(BinaryDeserializer d) {
		GameSeconds = d.ReadFloat();
		GameTimeScale = d.ReadFloat();
		RealSeconds = d.ReadFloat();
	}

	protected override void DoSerialize(BinarySerializer s) {
        s.Write(GameSeconds);
		s.Write(GameTimeScale);
		s.Write(RealSeconds);
	}
}
}
