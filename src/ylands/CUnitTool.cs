/*
 * Base for per-unit helper components. Awake finds or creates a shared StepParticles scene object
 * that parents spawned effects. OnModelAttached stores the unit and its prototype for subclasses.
 * Static helpers read the voxel at a world position together with the voxel above it, and test a
 * voxel against the water ID.
 */
using TerrainEngine;
using UnityEngine;

namespace ylands
{
    public abstract class CUnitTool : MonoBehaviour
    {
        protected UnitPrototype m_UnitPrototype;
        protected GameObject m_ParentObject;
        protected Unit m_Unit;

        private static AssetID m_WaterAssedID = new AssetID(2);

        protected void Awake()
        {
            // Lookup by name lets all units share one parent object; GameObject.Find only finds
            // active objects.
            m_ParentObject = GameObject.Find("StepParticles");
            if (m_ParentObject == null)
            {
                m_ParentObject = new GameObject("StepParticles");
            }
        }

        public static Voxel GetVoxel(TerrainEngine.WorldEngine engine, out Voxel overlayVoxel, Vector3 position)
        {
            overlayVoxel = null;
            var block = engine.GetBlockFromWorldPosition(position);
            // A position outside any block returns null for both voxels.
            if (block == null)
            {
                return null;
            }
            VectorI3 posInBlock = block.GetVoxelFromWorldPosition(position);
            // The overlay voxel is the one directly above, read from the same block.
            var overlayVoxelID = block.GetByte(posInBlock.x, posInBlock.y + 1, posInBlock.z);
            overlayVoxel = g.DB.GetVoxel(overlayVoxelID);
            var voxelID = block.GetByte(posInBlock.x, posInBlock.y, posInBlock.z);
            return g.DB.GetVoxel(voxelID);
        }

        public static bool IsWater(Voxel topVoxel)
        {
            if (topVoxel != null)
            {
                // A null voxel counts as not water.
                return topVoxel.ID.Equals(m_WaterAssedID);
            }

            return false;
        }

        public virtual void OnModelAttached(Unit unit)
        {
            m_Unit = unit;
            m_UnitPrototype = m_Unit.Prototype as UnitPrototype;
        }

        public virtual void OnModelDetached(Unit entity)
        {
        }
    }
}
