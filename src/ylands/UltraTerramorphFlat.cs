/*
 * Brush that flattens terrain toward the plane through info.firstVoxel, measured along
 * info.normalDirection. For each non-border voxel it first looks for the surface. From a solid
 * voxel it steps outward to the first voxel with no solid volume; from an empty voxel it steps
 * inward to the first solid one and then back one step. Either search gives up after 25 steps. The
 * surface coordinate is then compared with the plane's coordinate: volume is removed when the
 * surface is past the plane, added when it falls short, and a fixed layered profile is written
 * when the two match.
 */
using System;
using TerrainEngine;

namespace ylands
{
	internal class UltraTerramorphFlat : IUltraTerramorphVoxel
	{
		/// <summary>
		/// Voxels of type 0 count as empty whatever volume they store, so leftover volume in
		/// typeless voxels does not stop the searches.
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
			byte voxelType = 0;
			float volume = 0f;
			Block.GetByteAndFloat(x, y, z, ref voxelType, ref volume, false);
			volume = this.GetSolidVolume(voxelType, volume);
			int steps = 0;
			int posX = x;
			int posY = y;
			int posZ = z;
			// A voxel above 1.99 starts the outward search and one below 0.01 the inward search;
			// any voxel in between is itself taken as the surface.
			if (volume > 1.99f)
			{
				// Stops only on solid volume 0, so partial voxels such as 0.5 are stepped past.
				while (volume > 0f)
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, 1);
					Block.GetByteAndFloat(posX, posY, posZ, ref voxelType, ref volume, false);
					volume = this.GetSolidVolume(voxelType, volume);
					// When the step limit is reached, the voxel is abandoned and nothing is
					// queued.
					if (++steps >= maxFlatteningPower)
					{
						return;
					}
				}
			}
			else if (volume < 0.01f)
			{
				do
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
					Block.GetByteAndFloat(posX, posY, posZ, ref voxelType, ref volume, false);
					if (++steps >= maxFlatteningPower)
					{
						return;
					}
					volume = this.GetSolidVolume(voxelType, volume);
				}
				while (volume < 0.01f);
				// The loop ends on the first solid voxel, so one step back lands on the last empty
				// voxel, and its volume is read again.
				IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, 1);
				Block.GetByteAndFloat(posX, posY, posZ, ref voxelType, ref volume, false);
				volume = this.GetSolidVolume(voxelType, volume);
			}
			// These flags go on the removals and the fixed profiles; the plain additions further
			// down pass no payload.
			ushort operationParams = new VoxelModificationPayload
			{
				PlayerInstigator = instigator,
				Flags = VoxelModificationFlags.DISINTEGRATE_VOXEL_OBJECTS
			}._rawView;
			int normalPos = this.GetNormalPos(info.firstVoxel.x, info.firstVoxel.y, info.firstVoxel.z, info.normalDirection);
			int surfacePos = this.GetNormalPos(posX, posY, posZ, info.normalDirection);
			// For example, with normal Up, firstVoxel.y 10 and the surface at y 12, 1.5 is removed
			// at y 12. If that voxel held only 0.4, the remaining 1.1 is removed at y 11.
			if (normalPos < surfacePos)
			{
				queue.Add(new VoxelPoint(Block, posX, posY, posZ, 0, volumeDelta, VoxelModificationType.REMOVE_VOLUME, operationParams));
				if (volume < volumeDelta)
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
					queue.Add(new VoxelPoint(Block, posX, posY, posZ, 0, volumeDelta - volume, VoxelModificationType.REMOVE_VOLUME, operationParams));
					return;
				}
			}
			else if (normalPos > surfacePos)
			{
				// When the plane coordinate plus the normal's sign equals the surface coordinate,
				// the column is set outright. From two steps out to one step in, it gets volume 0,
				// 0.51, and then the brush type at 1.51 and at 2.
				if (normalPos + this.GetSign(info.normalDirection) == surfacePos)
				{
					float topVolume = 0.51f;
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, 2);
					queue.Add(new VoxelPoint(Block, posX, posY, posZ, 0, 0f, VoxelModificationType.SET_VOLUME, operationParams));
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
					queue.Add(new VoxelPoint(Block, posX, posY, posZ, 0, topVolume, VoxelModificationType.SET_VOLUME, operationParams));
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
					queue.Add(new VoxelPoint(Block, posX, posY, posZ, (type == 0) ? originType : type, topVolume + 1f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
					queue.Add(new VoxelPoint(Block, posX, posY, posZ, (type == 0) ? originType : type, 2f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
					return;
				}
				// Otherwise 1.5 of the brush type is added at the surface, using the no-load mode
				// when that voxel has type 0. If the surface volume is above 0.5, the excess over
				// 0.5 is also added one step further out.
				voxelType = Block.GetByte(posX, posY, posZ, false);
				queue.Add(new VoxelPoint(Block, posX, posY, posZ, (type == 0) ? originType : type, volumeDelta, (voxelType == 0) ? VoxelModificationType._DOES_NOT_REQUIRE_LOAD_FIRST : VoxelModificationType.SET_TYPE_ADD_VOLUME));
				if (volume > 0.5f)
				{
					IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, 1);
					voxelType = Block.GetByte(posX, posY, posZ, false);
					queue.Add(new VoxelPoint(Block, posX, posY, posZ, (type == 0) ? originType : type, volume - 0.5f, (voxelType == 0) ? VoxelModificationType._DOES_NOT_REQUIRE_LOAD_FIRST : VoxelModificationType.SET_TYPE_ADD_VOLUME));
				}
			}
			else
			{
				// At the plane the column gets a fixed profile: 0 one step out, 0.51 at the
				// surface, 1.51 one step in and 2 two steps in, all with the brush type, or
				// originType when type is 0.
				float topVolume = 0.51f;
				IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, 1);
				queue.Add(new VoxelPoint(Block, posX, posY, posZ, (type == 0) ? originType : type, 0f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
				IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
				queue.Add(new VoxelPoint(Block, posX, posY, posZ, (type == 0) ? originType : type, topVolume, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
				IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
				queue.Add(new VoxelPoint(Block, posX, posY, posZ, (type == 0) ? originType : type, topVolume + 1f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
				IUltraTerramorphVoxel.AddPosInNormal(ref posX, ref posY, ref posZ, info.normalDirection, -1);
				queue.Add(new VoxelPoint(Block, posX, posY, posZ, (type == 0) ? originType : type, 2f, VoxelModificationType.SET_TYPE_SET_VOLUME, operationParams));
			}
		}

		public override bool CanModifyTerrainNearPlayer()
		{
			return false;
		}

		/// <summary>
		/// Volume moved per voxel in the past-plane and short-of-plane cases.
		/// </summary>
		private const float volumeDelta = 1.5f;

		/// <summary>
		/// Maximum number of steps for either surface search.
		/// </summary>
		private const float maxFlatteningPower = 25f;
	}
}
