/*
 * When Draw is on, OnDrawGizmos walks every terrain block that has an object and, for each chunk
 * entry in that block's voxel save data, draws a half-transparent cube colored by what the entry
 * holds: magenta for delta plus compressed data, cyan for delta only, green for compressed only.
 */
using ylands;
using UnityEngine;

class ChunkVoxelSaveDataDebugDraw : MonoBehaviour
{
	public bool Draw;

	public void OnDrawGizmos()
	{
		if (!Draw) return;
		var engine = ylands.g.World.Engine;
		if (engine == null) return;

		var enumerator = engine.GetBlockEnumerator();
		while (enumerator.MoveNext())
		{
			var block = enumerator.Current;
			if (block.Object != null)
			{
				DebugDrawTerrainBlockSaveData(block);
			}
		}
	}

	public void DebugDrawTerrainBlockSaveData(TerrainEngine.TerrainBlock block)
	{
		var data = block.GetWorldBlockData();
		var chunkSize = TerrainUtil.ChunkSize(block.Information);

		// The dictionary stays locked for the whole loop, so it is enumerated under its own lock.
		lock (data._voxelData)
		{
			foreach (var kvp in data._voxelData)
			{
				var chunkIndex = kvp.Key;
				var saveData = kvp.Value;

				var color = new Color();
				if (saveData.HasDelta && saveData.HasCompressedData)
				{
					color = Color.magenta;
				}
				else if (saveData.HasDelta)
				{
					color = Color.cyan;
				}
				else if (saveData.HasCompressedData)
				{
					color = Color.green;
				}
				else
				{
					// An entry with neither delta nor compressed data is logged and gets no cube.
					Debug.LogError("entry with no save data");
					continue;
				}
				color.a = color.a * 0.5f;
				Gizmos.color = color;

				var position = new TerrainEngine.TerrainChunk(block, chunkIndex).WorldPosition;
				// Gizmos.DrawCube takes a center, so half the chunk size is added to WorldPosition
				// before drawing a cube of chunk size.
				position += chunkSize / 2;
				Gizmos.DrawCube(position, chunkSize);
			}
		}
	}
}
