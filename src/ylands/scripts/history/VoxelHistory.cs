using UnityEngine;

namespace ylands.scripts.history
{
    /// <summary>
    /// Voxel found in history.
    /// </summary>
    public struct VoxelHistory
    {
        /// <summary>
        /// Voxel info.
        /// </summary>
        public VectorI3 blockPos, voxelPos;
        /// <summary>
        /// Type and volume of the voxel before the change.
        /// </summary>
        public byte originType;
        public float originVolume;

        /// <summary>
        /// Last change.
        /// </summary>
        public byte newType;
        /// <summary>
        /// Volume of the voxel after the last change.
        /// </summary>
        public float newVolume;
    }
}
