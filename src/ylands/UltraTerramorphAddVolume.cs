/*
 * Brush that adds volume, scaled by how empty the edited region is. Init averages the volume over
 * the region and sets emptynessModifier from that average. TerramorphVoxel then queues volume
 * additions scaled by this factor, and gives nearly empty border voxels only a small seed amount.
 */
using TerrainEngine;

namespace ylands
{
	public class UltraTerramorphAddVolume : IUltraTerramorphVoxel
	{
		public override void TerramorphVoxel(TerrainModification queue, TerrainBlock Block, int x, int y, int z, byte originType, byte type, float volumeModificator, TransientPlayerId instigator, UltraTerraformingInfo info, bool onBorder)
		{
			if (this.emptynessModifier == 0f)
			{
				return;
			}
			// A type of 0 means the voxel takes originType.
			type = ((type == 0) ? originType : type);
			float volume = 0f;
			byte voxelType = 0;
			Block.GetByteAndFloat(x, y, z, ref voxelType, ref volume, false);
			if (onBorder)
			{
				// Border voxels holding at most 0.01 get 0.02 added; fuller border voxels are left
				// alone.
				if (volume <= 0.01f)
				{
					queue.Add(new VoxelPoint(Block, x, y, z, type, 0.02f, VoxelModificationType.ADD_VOLUME));
					return;
				}
			}
			else
			{
				VoxelModificationType modificationType;
				// Type 2 is added only over empty voxels or voxels already of type 2. Other types
				// set the type over non-empty voxels and use a different mode over empty ones.
				if (type != 2)
				{
					if (voxelType != 0)
					{
						modificationType = VoxelModificationType.SET_TYPE_ADD_VOLUME;
					}
					else
					{
						modificationType = VoxelModificationType._DOES_NOT_REQUIRE_LOAD_FIRST;
					}
				}
				else
				{
					if (voxelType != 0 && voxelType != 2)
					{
						return;
					}
					modificationType = VoxelModificationType.SET_TYPE_ADD_VOLUME;
				}
				// For example, volumeModificator 1 with a modifier of 100 adds 0.25 * 1 * 100 =
				// 25, while a modifier of 1 adds 0.25.
				queue.Add(new VoxelPoint(Block, x, y, z, type, 0.25f * volumeModificator * this.emptynessModifier, modificationType));
			}
		}

		public override void Init(TerrainBlock Block, VectorI3 min, VectorI3 max, UltraTerraformingInfo info)
		{
			float averageVolume = 0f;
			for (int i = min.x; i <= max.x; i++)
			{
				for (int j = min.y; j <= max.y; j++)
				{
					for (int k = min.z; k <= max.z; k++)
					{
						averageVolume += Block.GetFloat(i, j, k, false);
					}
				}
			}
			// The divisor counts the voxels in the region, bounds included.
			averageVolume /= (float)((max.x - min.x + 1) * (max.y - min.y + 1) * (max.z - min.z + 1));
			// An average below 0.05 gives 10, or 100 when info.firstVoxel equals info.voxel; below
			// 0.2 gives 4; otherwise the factor is 1.
			if (averageVolume < 0.05f)
			{
				if (info.firstVoxel == info.voxel)
				{
					this.emptynessModifier = 100f;
					return;
				}
				this.emptynessModifier = 10f;
				return;
			}
			else if (averageVolume < 0.2f)
			{
				this.emptynessModifier = 4f;
				return;
			}
			else
			{
				this.emptynessModifier = 1f;
				return;
			}
		}

		public override bool CanModifyTerrainNearPlayer()
		{
			return false;
		}

		private float emptynessModifier = 1f;
	}
}
