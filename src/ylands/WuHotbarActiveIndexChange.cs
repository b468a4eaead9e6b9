/*
 * Replicates which hotbar slot a player has selected. Fire sets the index locally and dispatches
 * it with the player uid. A client looks the player up and repeats Apply, which also brings the
 * player's state in line with the new active slot. Listeners then get the base notification,
 * followed by OnActiveHotbarSlotChange.
 */
using ylands.persistence;

namespace ylands {
    internal class WuHotbarActiveIndexChange : EntityScopedWorldUpdateBase {
        public WuHotbarActiveIndexChange() {
        }

        public static void Fire(Player player, int index) {
            Apply(player, index);
            Dispatch(new WuHotbarActiveIndexChange {
                _entityId = player.Uid,
                Index = index,
                Player = player
            });
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            // An unknown uid yields null and the update is ignored. A uid naming a non-Player
            // entity makes the cast throw.
            Player = (Player) g.GameState.World.GetEntity(_entityId);
            if (Player != null)
            {
                Apply(Player, Index);
                NotifyLocalListeners(state);
            }
            return false;
        }

        public static void Apply(Player player, int index) {
            player._activeHotbarIndex = index;
            player._MatchStateWithActiveHotbarSlot();
        }

        public override void NotifyLocalListeners(ClientGameState state) {
            base.NotifyLocalListeners(state);
            Player.Callbacks.OnActiveHotbarSlotChange.Invoke();
        }

        protected override void DoDeserialize(BinaryDeserializer d) {
            base.DoDeserialize(d);
            Index = d.ReadInt();
        }

        protected override void DoSerialize(BinarySerializer s) {
            base.DoSerialize(s);
            s.Write(Index);
        }

        public int Index {
            get;
            private set;
        }

        public Player Player { get; private set; }
    }
}
