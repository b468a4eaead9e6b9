/*
 * Packs the parameters of a voxel modification into a ushort, so they can be passed or stored as
 * one raw value.
 */
namespace ylands
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit)]
    public struct VoxelModificationPayload
    {
        /// <summary>
        /// Shares storage with both fields below. PlayerInstigator starts at byte 0 and Flags at
        /// byte 1, so writing any of them changes _rawView.
        /// </summary>
        [FieldOffset(0)]
        public ushort _rawView;

        [FieldOffset(0)]
        public TransientPlayerId PlayerInstigator;
        [FieldOffset(1)]
        public VoxelModificationFlags Flags;

        public static explicit operator ushort(VoxelModificationPayload data)
        {
            return data._rawView;
        }

        public static explicit operator VoxelModificationPayload(ushort _rawView)
        {
            return new VoxelModificationPayload {_rawView = _rawView};
        }

        public void Initialize(bool bDestroyVoxelObjects, bool bProcessVoxelLoot, Player instigator)
        {
            // Zeroing the raw view first clears both bytes before the flags and player are set.
            _rawView = 0;
            Flags = VoxelModificationFlags.NONE;
            if (bDestroyVoxelObjects)
            {
                Flags = Flags | VoxelModificationFlags.DESTROY_VOXEL_OBJECTS;
            }
            if (bProcessVoxelLoot)
            {
                Flags = Flags | VoxelModificationFlags.PROCESS_VOXEL_LOOT;
            }
            // A null instigator stores a default-constructed id.
            PlayerInstigator = (instigator != null) ? instigator.TransientId : new TransientPlayerId();
        }
    }
}
