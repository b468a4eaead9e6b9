namespace ylands
{
    /// <remarks>
    /// Don't change integer values - enum has to be stable across binary versions.
    /// </remarks>
    public enum SpawnJobType : ushort
    {
        /// <summary>
        /// Individual job, to be processed independently.
        /// </summary>
        Individual=0,

        /// <summary>
        /// Info job which is processed when all block entities are spawned.
        /// </summary>
        AllBlockEntitiesSpawned=1
    }
}
