/*
 * Adjusts the active camera after a player is rotated instantly. The local player's camera is
 * updated directly, while other players get a dispatched update. On receipt, only the machine
 * whose local player matches the id acts on it.
 */
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Rotates the local player "instantly" by updating the active camera after the player's rotation.
	/// </summary>
	class WuUpdateCameraRotation : WorldUpdate
	{
		Yuid PlayerId;
		Vector3 NewRotation;
		
		public static void Fire(Player player, Vector3 newRotation)
		{
			// Local player: applied at once, with nothing sent over the network.
			if(player.Uid == g.Player.Uid) {
				Apply(player.Uid, newRotation);
			} else
				Dispatch(new WuUpdateCameraRotation() {
					PlayerId = player.Uid,
					NewRotation = newRotation,
				});
		}
		
		public static void Apply(Yuid playerId, Vector3 newRotation)
		{
			// This id check makes every other machine ignore the update.
			if(playerId == g.Player.Uid)
				g.CameraMgr.activeCamera.UpdateCameraPositionAfterPlayerInstantRotation(newRotation);
		}
		
		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(PlayerId);
		    s.Write(NewRotation);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    PlayerId = new Yuid(d.ReadUInt());
		    NewRotation = d.ReadVector3();
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			Apply(PlayerId, NewRotation);
			return base.UpdateClientState(state);
		}

	}
}
