/*
 * Sets or clears a player's temporary state. Fire dispatches the player id and the state, then
 * applies it locally. Clients deserialize the state with the world's replicate context and apply
 * it to the player found by id.
 */
using UnityEngine;

namespace ylands
{
	public class WuSetPlayerState : WorldUpdate {
		Yuid PlayerId;
		ITemporaryPlayerState State;
		
		public static void Fire(Player player, ITemporaryPlayerState state)
		{
			Dispatch(new WuSetPlayerState() {
				PlayerId = player.Uid,
				State = state
			});

			Apply(player, state);
		}
		
		public static void Apply(Player player, ITemporaryPlayerState state)
		{
            // A null state means leave: the reference is cleared before the old state's Leave
            // runs.
            if (state == null)
            {
                var oldState = player.TemporaryState;
                player.TemporaryState = null;
                oldState.Leave(player);
            }
            else
            {
                // Assigned before Enter so that Enter sees it as the player's current state.
                player.TemporaryState = state;
                state.Enter(player);
            }
        }
		
		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(PlayerId);
		    // Written with the replicate write context; DoDeserialize reads it back with the
		    // matching read context.
		    s.Write((IBinarySerializable) State, g.World.MpReplicateWriteContext);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    PlayerId = new Yuid(d.ReadUInt());
		    State = (ITemporaryPlayerState) d.ReadBinarySerializable(g.World.MpReplicateReadContext);
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			var player = g.World.GetEntity(PlayerId) as Player;
            if (player != null)
            { Apply(player, State); }
            else
            { Debug.LogError("wuSetPlayerState error"); }
			// The base result is returned whether or not the player was found.
			return base.UpdateClientState(state);
		}
	}
}
