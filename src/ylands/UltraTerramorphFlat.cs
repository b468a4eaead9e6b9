using System;
using TerrainEngine;

namespace ylands
{
	internal class UltraTerramorphFlat : IUltraTerramorphVoxel
	{
		/// <summary>
		/// Voxels of type 0 count as empty whatever volume they hold.
		/// </summary>
		private float GetSolidVolume(byte type, float volume)
		{
			if (type == 0)
			{
				return 0f;
			}
			return volume;
		}

		public override void TerramorphVoxel(TerrainModification queue, TerrainBlock Block, int x, int y, int z, byte originType, byte type, float volumeModificator, TransientPlayerId instigator, UltraTerraformingInfo info, bool onBorder)
		{
			if (onBorder)
			{
				return;
			}
			byte b = 0;
			float num = 0f;
			Block.GetByteAndFloat(x, y, z, ref b, ref num, false);
			num = this.GetSolidVolume(b, num);
			int num2 = 0;
			int num3 = x;
			int num4 = y;
			int num5 = z;
			// Solid voxels climb along the normal to the surface, empty ones descend to it; each
			// stops after 25 steps without changing anything.
			if (num > 1.99f)
			{
				while (num > 0f)
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, 1);
					Block.GetByteAndFloat(num3, num4, num5, ref b, ref num, false);
					num = this.GetSolidVolume(b, num);
					if (++num2 >= 25f)
					{
						return;
					}
				}
			}
			else if (num < 0.01f)
			{
				do
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, -1);
					Block.GetByteAndFloat(num3, num4, num5, ref b, ref num, false);
					if (++num2 >= 25f)
					{
						return;
					}
					num = this.GetSolidVolume(b, num);
				}
				while (num < 0.01f);
				// Steps back up to the first empty voxel over the surface.
				IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, 1);
				Block.GetByteAndFloat(num3, num4, num5, ref b, ref num, false);
				num = this.GetSolidVolume(b, num);
			}
			ushort operationParams = new VoxelModificationPayload
			{
				PlayerInstigator = instigator,
				Flags = VoxelModificationFlags.DISINTEGRATE_VOXEL_OBJECTS
			}._rawView;
			// Compares the surface height with the height of the voxel where the stroke began.
			int normalPos = this.GetNormalPos(info.firstVoxel.x, info.firstVoxel.y, info.firstVoxel.z, info.normalDirection);
			int normalPos2 = this.GetNormalPos(num3, num4, num5, info.normalDirection);
			// Above the reference the surface is cut by 1.5, including the voxel below when the
			// top holds less than 1.5.
			if (normalPos < normalPos2)
			{
				queue.Add(new VoxelPoint(Block, num3, num4, num5, 0, 1.5f, VoxelModificationType.REMOVE_VOLUME, operationParams));
				if (num < 1.5f)
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, -1);
					queue.Add(new VoxelPoint(Block, num3, num4, num5, 0, 1.5f - num, VoxelModificationType.REMOVE_VOLUME, operationParams));
					return;
				}
			}
			else if (normalPos > normalPos2)
			{
				// Just one step below the reference: rebuild the top three voxels as 2, 1.51 and
				// 0.51 and empty the one over them.
				if (normalPos + this.GetSign(info.normalDirection) == normalPos2)
				{
					float num6 = 0.51f;
					IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, 2);
					queue.Add(new VoxelPoint(Block, num3, num4, num5, 0, 0f, VoxelModificationType.SET_VOLUME, operationParams));
					IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, -1);
					queue.Add(new VoxelPoint(Block, num3, num4, num5, 0, num6, VoxelModificationType.SET_VOLUME, operationParams));
					IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, -1);
					queue.Add(new VoxelPoint(Block, num3, num4, num5, (type == 0) ? originType : type, num6 + 1f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
					IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, -1);
					queue.Add(new VoxelPoint(Block, num3, num4, num5, (type == 0) ? originType : type, 2f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
					return;
				}
				b = Block.GetByte(num3, num4, num5, false);
				queue.Add(new VoxelPoint(Block, num3, num4, num5, (type == 0) ? originType : type, 1.5f, (b == 0) ? VoxelModificationType._DOES_NOT_REQUIRE_LOAD_FIRST : VoxelModificationType.SET_TYPE_ADD_VOLUME));
				if (num > 0.5f)
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, 1);
					b = Block.GetByte(num3, num4, num5, false);
					queue.Add(new VoxelPoint(Block, num3, num4, num5, (type == 0) ? originType : type, num - 0.5f, (b == 0) ? VoxelModificationType._DOES_NOT_REQUIRE_LOAD_FIRST : VoxelModificationType.SET_TYPE_ADD_VOLUME));
				}
			}
			else
			{
				// At the reference height the same stack is set with the brush type, again topping
				// out at 0.51.
				float num7 = 0.51f;
				IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, 1);
				queue.Add(new VoxelPoint(Block, num3, num4, num5, (type == 0) ? originType : type, 0f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
				IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, -1);
				queue.Add(new VoxelPoint(Block, num3, num4, num5, (type == 0) ? originType : type, num7, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
				IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, -1);
				queue.Add(new VoxelPoint(Block, num3, num4, num5, (type == 0) ? originType : type, num7 + 1f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
				IUltraTerramorphVoxel.AddPosInNormal(ref num3, ref num4, ref num5, info.normalDirection, -1);
				queue.Add(new VoxelPoint(Block, num3, num4, num5, (type == 0) ? originType : type, 2f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
			}
		}

		public override bool CanModifyTerrainNearPlayer()
		{
			return false;
		}

		private const float volumeDelta = 1.5f;

		private const float maxFlatteningPower = 25f;
	}
}
