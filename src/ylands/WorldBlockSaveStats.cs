namespace ylands
{
    /// <summary>
    /// Provides data on what sizes of world blocks exactly were saved.
    /// </summary>
    public struct WorldBlockSaveStats
    {
        /// <summary>
        /// The sum of all block entities together, uncompressed.
        /// </summary>
        public int EntityBytes;

        /// <summary>
        /// Sizes of terrain voxel data.
        /// </summary>
        public int TerrainBytes;
    }
}
