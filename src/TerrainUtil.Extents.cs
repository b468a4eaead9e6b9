using UnityEngine;

/// <summary>
/// The cells of the terrain grid around a world position, as centre and size, the form
/// DebugUtil.DrawWireCube takes.
/// </summary>
public static partial class TerrainUtil {
	public static void VoxelExtent(Vector3 position, out Vector3 center, out Vector3 size) {
		CellExtent(position, TerrainEngine.TerrainInformation.kVoxelSize, out center, out size);
	}
	public static void ChunkExtent(Vector3 position, out Vector3 center, out Vector3 size) {
		CellExtent(position, TerrainEngine.TerrainInformation.kChunkSize, out center, out size);
	}
	public static void BlockExtent(Vector3 position, out Vector3 center, out Vector3 size) {
		CellExtent(position, TerrainEngine.TerrainInformation.kBlockSize, out center, out size);
	}
	static void CellExtent(Vector3 position, float cell, out Vector3 center, out Vector3 size) {
		size = Vector3.one * cell;
		center = new Vector3(Mathf.Floor(position.x / cell) + 0.5f, Mathf.Floor(position.y / cell) + 0.5f, Mathf.Floor(position.z / cell) + 0.5f) * cell;
	}
}
