/*
 * Records one surface crossing inside a block: the local voxel row, the voxel data below and above
 * it, and a fractional height (the row plus the iso offset, then scaled), with properties that
 * convert the row and height to world space.
 */
namespace TerrainEngine
{
    public struct SurfaceTransition
    {
        public TerrainBlock Block;
        public int LocalVoxelY;
        public float LocalHeight;

        public ByteData DataAbove;
        public ByteData DataBelow;
        public SurfaceTransitionType Type;

        public SurfaceTransition(TerrainBlock block, int localY, ByteData dataBelow, ByteData dataAbove, float isoValue, SurfaceTransitionType type)
        {
            Block = block;
            LocalVoxelY = localY;
            DataAbove = dataAbove;
            DataBelow = dataBelow;

            // For example, localY 4 with isoValue 0.5 gives 4.5 here, and the next line scales
            // that to 3.375.
            this.LocalHeight = localY + isoValue;
            LocalHeight *= 0.75f;
            Type = type;
        }

        public float WorldHeight { get { return LocalHeight + Block.WorldPosition.y; } }
        public int WorldVoxelY   { get { return LocalVoxelY + Block.Coordinates.y * 128; } }
    }
}
