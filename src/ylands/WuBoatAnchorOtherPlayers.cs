/*
 * Replicates putting a player into, or taking them out of, a temporary state anchored to a boat.
 * Fire sends the update and also applies it locally. Receiving clients rebuild the player, boat
 * and state from the serialized ids and apply the same change. A null state means leaving, and
 * then the boat may be absent.
 */
using ylands;

namespace ylands
{
    public class WuBoatAnchorOtherPlayers : WorldUpdate
    {
        private Yuid PlayerId;
        private ITemporaryPlayerState State;
        private Yuid BoatId;

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            // The field order here must match DoDeserialize: PlayerId, then BoatId, then State.
            s.Write(PlayerId);
            s.Write(BoatId);
            s.Write((IBinarySerializable) State, g.World.MpReplicateWriteContext);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            PlayerId = new Yuid(d.ReadUInt());
            BoatId = new Yuid(d.ReadUInt());
            State = (ITemporaryPlayerState) d.ReadBinarySerializable(g.World.MpReplicateReadContext);
        }

        public static void Fire(Player player, Boat boat, ITemporaryPlayerState state)
        {
            var wu = new WuBoatAnchorOtherPlayers
            {
                PlayerId = player.Uid,
                State = state,
                BoatId = boat != null ? boat.Uid : Yuid.Empty
            };
            WorldUpdate.Dispatch(wu);
            Apply(player, boat, state);
        }

        public static void Apply(Player player, Boat boat, ITemporaryPlayerState state)
        {
            // The leaving path unfreezes the client first. It clears TemporaryState before calling
            // Leave on the old state, then detaches the player and lets it fall freely.
            if (state == null)
            {
                if (g.IsClient)
                {
                    player.BoltScript.Freeze(false);
                }
                var oldState = player.TemporaryState;
                player.TemporaryState = null;
                oldState?.Leave(player);
                player._SetParentTransformId(0);
                player.Motion.Type = MotionType.FREE_FALL;
            }
            else
            {
                // The entering path needs a non-null boat for its anchor transform. The player is
                // locked to animation and frozen on clients.
                player.TemporaryState = state;
                state.Enter(player);
                player._SetParentTransformId(boat.AnchorTransformCode);
                player.Motion.Type = MotionType.ANIMATION_LOCKED;
                if (g.IsClient)
                {
                    player.BoltScript.Freeze(true);
                }
            }
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            var player = g.World.GetEntity(PlayerId) as Player;
            var boat = g.World.GetEntity(BoatId) as Boat;
            // A missing boat is accepted only when the state is null, the same rule that Apply's
            // entering path relies on.
            if (player != null && (boat != null || State == null))
                Apply(player, boat, State);
            else
            {
                UnityEngine.Debug.LogError("WuBoatAnchorOtherPlayers error");
            }
            return base.UpdateClientState(state);
        }
    }
}
