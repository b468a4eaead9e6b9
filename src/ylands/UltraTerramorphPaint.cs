/*
 * Brush that repaints the top layers of terrain with info.voxelType without changing their volume.
 * For each non-border voxel it searches along info.normalDirection for the surface, treating fluid
 * voxels as empty on the way down. If the search takes more than 5 steps, it falls back to the
 * plane of info.voxel. Starting one step beyond where the search ended, it then sets the type of
 * four voxels going inward, skipping any fluid voxels.
 */
using System;
using TerrainEngine;

namespace ylands
{
	internal class UltraTerramorphPaint : IUltraTerramorphVoxel
	{
		public override void TerramorphVoxel(TerrainModification queue, TerrainBlock Block, int x, int y, int z, byte originType, byte type, float volumeModificator, TransientPlayerId instigator, UltraTerraformingInfo info, bool onBorder)
		{
			if (onBorder)
			{
				return;
			}
			WorldEngine parent = Block.Parent;
			byte voxelType = 0;
			float volume = 0f;
			Block.GetByteAndFloat(x, y, z, ref voxelType, ref volume, false);
			int posX = x;
			int posY = y;
			int posZ = z;
			int normalPos = this.GetNormalPos(info.voxel.x, info.voxel.y, info.voxel.z, info.normalDirection);
			int steps = 0;
			// Fluid voxels never start the outward search, even when full; they take the inward
			// branch instead.
			if (volume > 1.99f && TerrainUtil.GetVoxelType(parent, voxelType) != VoxelTypes.FLUID)
			{
				while (volume > 0f)
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, 1);
					Block.GetByteAndFloat(posX, posY, posZ, ref voxelType, ref volume, false);
					if (++steps > 5)
					{
						// After more than 5 steps, the coordinate on the normal axis is reset to
						// info.voxel's plane while the other two are kept.
						base.SetPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, normalPos);
						break;
					}
				}
			}
			else if (volume < 0.01f || TerrainUtil.GetVoxelType(parent, voxelType) == VoxelTypes.FLUID)
			{
				// Sets the volume to 1 so an earlier high value cannot end the downward search early.
				volume = 1f;
				do
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
					Block.GetByteAndFloat(posX, posY, posZ, ref voxelType, ref volume, false);
					if (++steps > 5)
					{
						base.SetPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, normalPos);
						// This extra inward step cancels the outward step after the loop, so the
						// position ends on the plane.
						IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
						break;
					}
				}
				while (volume < 0.01f || TerrainUtil.GetVoxelType(parent, voxelType) == VoxelTypes.FLUID);
				IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, 1);
				volume = Block.GetFloat(posX, posY, posZ, false);
			}
			ushort operationParams = new VoxelModificationPayload
			{
				PlayerInstigator = instigator,
				Flags = VoxelModificationFlags.NONE
			}._rawView;
			IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, 1);
			for (int i = 0; i < 4; i++)
			{
				if (TerrainUtil.GetVoxelType(parent, Block.GetByte(posX, posY, posZ, false)) != VoxelTypes.FLUID)
				{
					// Adding 0 volume in SET_TYPE_ADD_VOLUME mode changes only the voxel's type.
					queue.Add(new VoxelPoint(Block, posX, posY, posZ, (byte)info.voxelType.m_Id, 0f, VoxelModificationType.SET_TYPE_ADD_VOLUME, operationParams));
				}
				IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
			}
		}

		public override bool CanModifyTerrainNearPlayer()
		{
			return true;
		}

		private const float volumeDelta = 1.5f;
	}
}
