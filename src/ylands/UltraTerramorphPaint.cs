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
			byte b = 0;
			float num = 0f;
			Block.GetByteAndFloat(x, y, z, ref b, ref num, false);
			int num2 = x;
			int num3 = y;
			int num4 = z;
			int normalPos = this.GetNormalPos(info.voxel.x, info.voxel.y, info.voxel.z, info.normalDirection);
			int num5 = 0;
			// Fluid is never counted as surface, so the search passes through it; the cap of 5
			// steps snaps back to the height of the clicked voxel.
			if (num > 1.99f && TerrainUtil.GetVoxelType(parent, b) != VoxelTypes.FLUID)
			{
				while (num > 0f)
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref num2, ref num3, ref num4, info.normalDirection, 1);
					Block.GetByteAndFloat(num2, num3, num4, ref b, ref num, false);
					if (++num5 > 5)
					{
						base.SetPosInNormal(ref num2, ref num3, ref num4, info.normalDirection, normalPos);
						break;
					}
				}
			}
			else if (num < 0.01f || TerrainUtil.GetVoxelType(parent, b) == VoxelTypes.FLUID)
			{
				// Sets num to 1 so an earlier high value cannot end the downward search early.
				num = 1f;
				do
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref num2, ref num3, ref num4, info.normalDirection, -1);
					Block.GetByteAndFloat(num2, num3, num4, ref b, ref num, false);
					if (++num5 > 5)
					{
						base.SetPosInNormal(ref num2, ref num3, ref num4, info.normalDirection, normalPos);
						IUltraTerramorphVoxel.AddPosInNormal(ref num2, ref num3, ref num4, info.normalDirection, -1);
						break;
					}
				}
				while (num < 0.01f || TerrainUtil.GetVoxelType(parent, b) == VoxelTypes.FLUID);
				IUltraTerramorphVoxel.AddPosInNormal(ref num2, ref num3, ref num4, info.normalDirection, 1);
				num = Block.GetFloat(num2, num3, num4, false);
			}
			ushort operationParams = new VoxelModificationPayload
			{
				PlayerInstigator = instigator,
				Flags = VoxelModificationFlags.NONE
			}._rawView;
			// Paints four voxels from one over the surface downward, skipping fluids.
			IUltraTerramorphVoxel.AddPosInNormal(ref num2, ref num3, ref num4, info.normalDirection, 1);
			for (int i = 0; i < 4; i++)
			{
				if (TerrainUtil.GetVoxelType(parent, Block.GetByte(num2, num3, num4, false)) != VoxelTypes.FLUID)
				{
					// Adds no volume, so only the voxel type changes.
					queue.Add(new VoxelPoint(Block, num2, num3, num4, (byte)info.voxelType.m_Id, 0f, VoxelModificationType.SET_TYPE_ADD_VOLUME, operationParams));
				}
				IUltraTerramorphVoxel.AddPosInNormal(ref num2, ref num3, ref num4, info.normalDirection, -1);
			}
		}

		public override bool CanModifyTerrainNearPlayer()
		{
			return true;
		}

		private const float volumeDelta = 1.5f;
	}
}
