/*
 * Detaches a player from its anchor across the network. Fire_Leave dispatches the player's id and
 * applies the detachment locally at once, while receiving clients look up the player by id and run
 * the same Apply, logging an error if the player is not found.
 */
using UnityEngine;

namespace ylands {
	public class WuAnchorPlayer : WorldUpdate {
		Yuid PlayerId;

		public static void Fire_Leave(Player player) {
			Dispatch(new WuAnchorPlayer() {
				PlayerId = player.Uid
			});

			Apply(player);
		}

		public static void Apply(Player player) {
			var anchor = player.Anchor;
			// The anchor reference is cleared before Leave is called, so Leave sees the player
			// already unanchored.
			player.Anchor = null;
			anchor.Leave(player);
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(PlayerId);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    // Reads the id as a uint, in the same single-field order that DoSerialize writes it.
		    PlayerId = new Yuid(d.ReadUInt());
		}

		public override bool UpdateClientState(ClientGameState state) {
			var player = g.World.GetEntity(PlayerId) as Player;
            if (player != null)
            {
                Apply(player);
                return base.UpdateClientState(state);
            }
            else
            {
                Debug.LogError("error WuAnchorPlayer");
                return base.UpdateClientState(state);
            }
        }
	}
}
