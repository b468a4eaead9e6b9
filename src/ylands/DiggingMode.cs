/*
 * Abstract base for digging modes. Subclasses must supply the terraform distance range. Everything
 * else has a default: the projector is used, a valid terramorph is built straight from the hit,
 * tool changes do nothing, there is no gizmo, and gizmo updates report success.
 */
using UnityEngine;

namespace ylands
{
	public abstract class DiggingMode
	{
		public virtual bool IsUsingProjector
		{
			get
			{
				return true;
			}
		}

		public abstract float TerraformMinDistance { get; }

		public abstract float TerraformMaxDistance { get; }

		public virtual TerramorphInfo CreateTerramorphInfo(TerrainEngine.TerrainBlock block, VectorI3 voxel, Vector3 hitPoint, Vector3 hitNormal, Vector3 rayOrigin, int actionIterationCount)
		{
			return new TerramorphInfo(true, block, voxel, hitPoint, hitNormal);
		}

		public virtual void ChangeToolSize(float delta)
		{
		}

		public virtual void ChangeMainMode()
		{
		}

		public virtual void ChangeShapeMode()
		{
		}

		public virtual void ChangeVoxelType()
		{
		}

		public virtual GameObject GetGizmoObject()
		{
			return null;
		}

		public virtual bool UpdateGizmoPosition()
		{
			return true;
		}
	}
}
