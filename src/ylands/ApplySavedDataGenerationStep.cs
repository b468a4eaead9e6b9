/*
 * Rebuilds a terrain block's voxels from saved data. For each saved chunk entry it fetches or
 * allocates the chunk, decodes any compressed snapshot into it, then applies any delta edits on
 * top. A BinaryDeserializer is created once per TaskThread and reused.
 */
using ylands.persistence;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
	public static class ApplySavedDataGenerationStep
	{
		public static void ApplySavedData(TerrainEngine.WorldBlockGenerationContext context, TaskThread thread, ref int canceled)
		{
			ApplySavedData(context.Block, thread);
		}

		public static void ApplySavedData(TerrainDatas block, TaskThread thread)
		{
			var voxelSize = block.Information.VoxelsPerChunk;
			// The deserializer is cached as a thread-local, so each task thread builds one and
			// reuses it for every block it loads.
			var desObj = thread.GetThreadLocal(typeof(BinaryDeserializer)) as BinaryDeserializer;
			if (desObj == null)
			{
				thread.SetThreadLocal(typeof(BinaryDeserializer), desObj = new BinaryDeserializer());
			}
			var savedData = block.GetWorldBlockData()._voxelData;
			// The lock covers the whole walk, so code taking the same lock can't change the map
			// while chunks are applied.
			lock (savedData)
			{
				var entries = savedData.Entries;
				// The walk stops when First or Next returns 0 or less, so an empty map applies
				// nothing.
				for (int mapToken = savedData.First(); mapToken > 0; mapToken = savedData.Next(mapToken))
				{
					var chunkAddress = entries[mapToken].Key;
					var worldData = entries[mapToken].Value;
					var chunkData = block.GetChunkDataOrAllocate(chunkAddress);
					if (worldData.HasCompressedData)
					{
						worldData.ApplyCompressedData(desObj, chunkData, voxelSize.x, voxelSize.y, voxelSize.z);
					}
					// The delta is applied after the compressed snapshot, so its edits land on the
					// decoded chunk.
					if (worldData.HasDelta)
					{
						worldData.ApplyDelta(chunkData);
					}
				}
			}
		}
	}
}
