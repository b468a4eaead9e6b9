/*
 * Sources produce modification batches, optionally filling a scratch batch, with a callback for
 * processed batches; locks expose release state.
 */
using UnityEngine;

public interface ITerrainModificationSource {
	TerrainModification GenerateBatch (TerrainModification inOptScratch);
	
	void OnProcessedBatch (TerrainModification modification);
}

public interface IVoxelModificationLock {
	bool IsReleased { get; }
}
