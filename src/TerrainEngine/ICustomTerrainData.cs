/*
 * Base class for custom per-block data that keeps its owning TerrainDatas. TerrainDatas.Clear
 * calls Clear on every user-data entry of this type.
 */
using UnityEngine;

namespace TerrainEngine
{
    public abstract class ICustomTerrainData
    {
        public readonly TerrainDatas Terrain;

        protected ICustomTerrainData(TerrainDatas terrain)
        {
            Terrain = terrain;
        }

        public TerrainInformation Information
        {
            get
            {
                return Terrain.Information;
            }
        }

        public virtual void Clear()
        { 
        }
    }
}
