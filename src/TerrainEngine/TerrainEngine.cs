/*
 * Provides a mesh post-processor that leaves meshes unchanged, shared through a static instance,
 * and a palette of arrays indexed by voxel type id that map each type to its voxel type, material
 * and submesh class.
 */
namespace TerrainEngine
{
	public sealed class EmptyChunkMeshPostProcessor : TerrainChunkMeshPostProcessor {

		public void PostProcessMesh(TaskThread thread, TerrainChunk chunk, TempMeshData data) {
		}

		public static EmptyChunkMeshPostProcessor Instance = new EmptyChunkMeshPostProcessor();
	}
}

namespace TerrainEngine
{
	using UnityEngine;

	public class VoxelPalette {

		public int[] VTypes;
		public VoxelTypes[] VTypeToVoxelType;
		public Material[] VTypeToMaterial;
		public int[] VTypeToSubmeshClass;
		public Material[] SubmeshClassToMaterial;
		public TerrainChunkMeshPostProcessor PostProcessor;

		public VoxelTypes GetType(int id) {
			return VTypeToVoxelType[id];
		}
	}
}
