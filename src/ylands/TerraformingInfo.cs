/*
 * Carries a terrain hit: the blocks, voxel coordinates, hit point and normal, plus the normal
 * snapped to its dominant axis. The parameterless constructor marks the info invalid. The full
 * constructor picks the axis whose absolute component strictly exceeds both others and stores the
 * unit vector along with a NormalDirection.
 */
using UnityEngine;

namespace ylands
{
	public class TerraformingInfo
	{
		public TerraformingInfo()
		{
			this.isValid = false;
		}

		public TerraformingInfo(bool isValid, TerrainEngine.TerrainBlock block, TerrainEngine.TerrainBlock firstVoxelBlock, VectorI3 voxel, VectorI3 firstVoxel, Vector3 hitPoint, Vector3 hitNormal)
		{
			this.isValid = isValid;
			this.block = block;
			this.firstVoxelBlock = firstVoxelBlock;
			this.voxel = voxel;
			this.firstVoxel = firstVoxel;
			this.hitPoint = hitPoint;
			this.hitNormal = hitNormal;
			// The raw normal is kept, and normalDirection keeps its default, when the largest
			// components tie. For example, (0.7, 0.7, 0) matches no branch.
			this.clampNormal = hitNormal;
			if (Mathf.Abs(hitNormal.x) > Mathf.Abs(hitNormal.y) && Mathf.Abs(hitNormal.x) > Mathf.Abs(hitNormal.z))
			{
				if (hitNormal.x > 0f)
				{
					// For example, (0.9, 0.3, -0.1) snaps to Vector3.right with direction Right.
					this.clampNormal = Vector3.right;
					this.normalDirection = NormalDirection.Right;
					return;
				}
				this.clampNormal = Vector3.left;
				this.normalDirection = NormalDirection.Left;
				return;
			}
			else if (Mathf.Abs(hitNormal.y) > Mathf.Abs(hitNormal.x) && Mathf.Abs(hitNormal.y) > Mathf.Abs(hitNormal.z))
			{
				if (hitNormal.y > 0f)
				{
					this.clampNormal = Vector3.up;
					this.normalDirection = NormalDirection.Up;
					return;
				}
				this.clampNormal = Vector3.down;
				this.normalDirection = NormalDirection.Down;
				return;
			}
			else
			{
				if (Mathf.Abs(hitNormal.z) <= Mathf.Abs(hitNormal.x) || Mathf.Abs(hitNormal.z) <= Mathf.Abs(hitNormal.y))
				{
					return;
				}
				if (hitNormal.z > 0f)
				{
					this.clampNormal = Vector3.forward;
					this.normalDirection = NormalDirection.Forward;
					return;
				}
				this.clampNormal = Vector3.back;
				this.normalDirection = NormalDirection.Back;
				return;
			}
		}

		public bool isValid;

		public TerrainEngine.TerrainBlock block;

		public TerrainEngine.TerrainBlock firstVoxelBlock;

		public VectorI3 voxel;

		public VectorI3 firstVoxel;

		public Vector3 hitPoint;

		public Vector3 hitNormal;

		public Vector3 clampNormal;

		public NormalDirection normalDirection;
	}
}
