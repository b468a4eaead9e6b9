/*
 * Brush that removes 0.25 times volumeModificator from each non-border voxel, tagged with the
 * instigator and the flag to disintegrate voxel objects. A type of 0 removes volume only; any
 * other type also sets that type on the voxel. Border voxels are left untouched.
 */
using System;
using TerrainEngine;

namespace ylands
{
	public class UltraTerramorphRemoveVolume : IUltraTerramorphVoxel
	{
		public override void TerramorphVoxel(TerrainModification queue, TerrainBlock Block, int x, int y, int z, byte originType, byte type, float volumeModificator, TransientPlayerId instigator, UltraTerraformingInfo info, bool onBorder)
		{
			if (!onBorder)
			{
				ushort operationParams = new VoxelModificationPayload
				{
					PlayerInstigator = instigator,
					Flags = VoxelModificationFlags.DISINTEGRATE_VOXEL_OBJECTS
				}._rawView;
				if (type == 0)
				{
					queue.Add(new VoxelPoint(Block, x, y, z, 0, 0.25f * volumeModificator, VoxelModificationType.REMOVE_VOLUME, operationParams));
					return;
				}
				queue.Add(new VoxelPoint(Block, x, y, z, type, 0.25f * volumeModificator, VoxelModificationType.SET_TYPE_REMOVE_VOLUME, operationParams));
			}
		}

		public override bool CanModifyTerrainNearPlayer()
		{
			return true;
		}
	}
}
