namespace TerrainEngine
{
    /// <summary>
    /// The voxels a TerrainModification touches, in absolute voxel indices (block coordinates
    /// times voxels per block, plus the local voxel), both ends inclusive. Empty holds no voxel:
    /// its minimum lies above its maximum.
    /// </summary>
    public struct TerrainModificationBounds
    {
        public VectorI3 MinInclusive;
        public VectorI3 MaxInclusive;

        public static TerrainModificationBounds Empty
        {
            get
            {
                return new TerrainModificationBounds
                {
                    MinInclusive = new VectorI3(int.MaxValue, int.MaxValue, int.MaxValue),
                    MaxInclusive = new VectorI3(int.MinValue, int.MinValue, int.MinValue)
                };
            }
        }

        public static TerrainModificationBounds FromBlockAndLocals(TerrainBlock block, VectorI3 localMinInclusive, VectorI3 localMaxInclusive)
        {
            return new TerrainModificationBounds
            {
                MinInclusive = block.GetWorldVoxel(localMinInclusive),
                MaxInclusive = block.GetWorldVoxel(localMaxInclusive)
            };
        }
    }
}
