/*
 * Extension methods for terrain objects: per-block WorldBlockData sits in the voxels'
 * VolatileUserData slot, and biome data comes from GetCustomData.
 */
using TerrainEngine;

namespace ylands
{
	public static class TerrainBlockExt {
		public static WorldBlockData GetWorldBlockData(this TerrainBlock block)
		{
			// Reads the same slot SetWorldBlockData writes, reached through Voxels.
			return (WorldBlockData)block.Voxels.VolatileUserData;
		}

		public static WorldBlockData GetWorldBlockData(this TerrainDatas block)
		{
			return (WorldBlockData)block.VolatileUserData;
		}

		public static void SetWorldBlockData(this TerrainDatas block, WorldBlockData blockData)
		{
			block.VolatileUserData = blockData;
		}

		public static PersistentBiomeData GetCachedBiomeData(this TerrainDatas block, bool forceGenerate, TaskThread thread)
		{
			PersistentBiomeData outBiomePieces = block.GetCustomData<PersistentBiomeData>();
			
			// Generation runs on the given thread only when forceGenerate is true.
			if (forceGenerate) outBiomePieces.Generate(thread);
			
			return outBiomePieces;
		}
		
		public static PersistentCaveBiomeData GetCachedCaveBiomeData(this TerrainDatas block)
		{
			PersistentCaveBiomeData outBiomePieces = block.GetCustomData<PersistentCaveBiomeData>();
			
			return outBiomePieces;
		}
	}
}
