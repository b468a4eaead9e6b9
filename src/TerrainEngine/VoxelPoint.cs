namespace TerrainEngine
{
    /// <summary>
    /// One voxel edit: the block, the block-local voxel, the type and volume it applies with its
    /// kind, and the edit's packed payload.
    /// </summary>
    public struct VoxelPoint
    {
        public TerrainBlock Block;
        public short x;
        public short y;
        public short z;
        public byte Type;
        public float Volume;
        public VoxelModificationType ModType;
        public ushort UserData;

        public VoxelPoint(TerrainBlock block, int x, int y, int z, byte type, float volume, VoxelModificationType modType, ushort userData = 0)
        {
            Block = block;
            this.x = (short)x;
            this.y = (short)y;
            this.z = (short)z;
            Type = type;
            Volume = volume;
            ModType = modType;
            UserData = userData;
        }
    }
}
