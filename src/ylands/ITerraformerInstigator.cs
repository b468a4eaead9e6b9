namespace ylands
{
    /// <summary>
    /// Contract for terraforming instigator - terraforming state and terraforming
    /// gun has to implement this interface.
    /// </summary>
    public interface ITerraformerInstigator
    {
        /// <summary>
        /// Source of terraforming: the player who triggered it, the terraformer, whether this is
        /// the first tick, and the batch time.
        /// </summary>
        TransientPlayerId TransientPlayerId{get;}
        IUltraTerraformer Terraformer{get;}
        bool FirstTick{get;}
        float TerraformingBatchTime{get;}
    }
}
