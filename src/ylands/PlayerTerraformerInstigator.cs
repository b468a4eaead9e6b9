
/*
 * Adapts a Player to the terraformer-instigator interface. The tool comes from the player's active
 * item, and the tick and timing values come from the player's currently executing action.
 */
namespace ylands
{
    public class PlayerTerraformerInstigator: ITerraformerInstigator
    {
        private Player _player;

        public PlayerTerraformerInstigator(Player player)
        {
            this._player = player;
        }

        public IUltraTerraformer Terraformer
        {
            get
            {
                return this._player.ActiveItem.GetUltraTerraformer();
            }
        }

        public bool FirstTick
        {
            get
            {
                // No running action, or an iteration count of zero or less, counts as the first
                // tick.
                if (this._player.ExecutingAction == null)
                {
                    return true;
                }
                if (this._player.ExecutingAction.CurrentIteration <= 0)
                {
                    return true;
                }
                return false;
            }
        }

        public TransientPlayerId TransientPlayerId
        {
            get
            {
                return this._player.TransientId;
            }
        }

        public float TerraformingBatchTime
        {
            get
            {
                if (this._player.ExecutingAction != null)
                {
                    // Elapsed unpaused real time since the action started; 0 when no action is
                    // running.
                    return YTime.UnpausedReal - this._player.ExecutingAction.TStart;
                }
                return 0f;
            }
        }
    }
}
