namespace ylands
{
    /// <summary>
    /// Provides data on what sizes of world data exactly were saved.
    /// </summary>
    public struct WorldSaveStats
    {
        /// <summary>
        /// Total size of player data.
        /// </summary>
        public int PlayerBytes;

        /// <summary>
        /// Total size of unit data.
        /// </summary>
        public int UnitBytes;

        /// <summary>
        /// Total size of misc data.
        /// </summary>
        public int MiscBytes;

        /// <summary>
        /// Total size of block entity data.
        /// </summary>
        public int BlockEntityBytes;

        /// <summary>
        /// Total size of uploaded terrain data.
        /// </summary>
        public int TerrainBytes;

        /// <summary>
        /// Scenario [unused, zero]
        /// </summary>
        public int Scenario;

        /// <summary>
        /// Explosives [unused, zero]
        /// </summary>
        public int Explosives;

        /// <summary>
        /// Total size of energy data.
        /// </summary>
        public int Energy;

        /// <summary>
        /// Total size of blueprint data.
        /// </summary>
        public int Blueprints;

        /// <summary>
        /// Total size of world data.
        /// </summary>
        public int TotalBytes;
    }
}
