/*
 * Contract for post-processing a terrain chunk's temporary mesh data on a task thread.
 */
using UnityEngine;

namespace TerrainEngine
{
	public interface TerrainChunkMeshPostProcessor
	{
		void PostProcessMesh (TaskThread thread, TerrainChunk chunk, TempMeshData data);
	}
}
