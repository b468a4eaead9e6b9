namespace TerrainEngine
{
    /// <summary>
    /// The voxel a TerrainRaycaster ray stopped at: its block, its block-local coordinates and
    /// the palette's kind of its type.
    /// </summary>
    public struct VoxelRaycastHit
    {
        public TerrainBlock Block;
        public int x;
        public int y;
        public int z;
        public VoxelTypes VoxelType;
    }
}
