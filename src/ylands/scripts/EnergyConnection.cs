namespace ylands.scripts
{
    /// <summary>
    /// Represents a relation between two entity ports by theirs Yuids and port ids.
    /// </summary>
    public struct EnergyConnection
    {
        /// <summary>
        /// Entity 1 id.
        /// </summary>
        public Yuid entityId1;

        /// <summary>
        /// Port 1 id within entity 1.
        /// </summary>
        public byte portId1;

        /// <summary>
        /// Entity 2 id.
        /// </summary>
        public Yuid entityId2;

        /// <summary>
        /// Port 2 id within entity 2.
        /// </summary>
        public byte portId2;
    }
}
