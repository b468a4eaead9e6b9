namespace ylands {
    /// <summary>
    /// Flags for modification of voxel
    /// </summary>
    public enum VoxelModificationFlags : byte {
        /// <summary>
        /// The flags take the high bits of the byte: bit 7 for loot and bit 6 for destroy.
        /// </summary>
        NONE = 0,

        PROCESS_VOXEL_LOOT = 1 << 7,

        DESTROY_VOXEL_OBJECTS = 1 << 6,

        /// <summary>
        /// Includes DESTROY_VOXEL_OBJECTS, so disintegration always implies destruction.
        /// </summary>
        DISINTEGRATE_VOXEL_OBJECTS =
            DESTROY_VOXEL_OBJECTS |
            (1 << 5)

    }
}
