/*
 * Per-chunk records of which fluids changed within a min-max voxel region, and which fluid meshes
 * to build.
 */
using UnityEngine;

namespace TerrainEngine.Fluid {
	public struct ChunkFluidChangeInfo {
		public TerrainChunk Chunk;
		public FluidBitSet ChangedFluids;
		public VectorI3 RegionMin;
		public VectorI3 RegionMax;
	}
	
	public struct ChunkFluidBuildInfo {
		public FluidBitSet MeshesToBuild;
	}
}
