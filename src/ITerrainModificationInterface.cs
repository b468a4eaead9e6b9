/*
 * Gathers terrain edits each frame and applies them to voxel data, then hands the resulting
 * FlushInfo to mesh rebuilding and to listeners. On the master, queued modification sources
 * produce batches that are culled, resolved to chunks and applied. On other peers, queued network
 * terrain changes are written directly. A single reusable PendingFlush acts as a lock that stays
 * unreleased until meshes are rebuilt. Update defers all work while that lock or any lock added
 * through OnAcquireDataLock is unreleased, so only one flush is in flight at a time.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;
using ylands;


public sealed class ITerrainModificationInterface : MonoBehaviour {

	public delegate void OnAcquireDataLocksDelegate(Action<IVoxelModificationLock> addDataLock);

	public Action<FlushInfo> OnFlushVoxels = new Action<FlushInfo>(a => {});

	public OnAcquireDataLocksDelegate OnAcquireDataLock = new OnAcquireDataLocksDelegate(a => {});

	private WorldEngine _engine;
	private TerrainProcessor _terrainProcessor;
	/// <summary>
	/// Callbacks gathered for the next flush; at dispatch they move to the pending flush.
	/// </summary>
	private List<Callback<FlushInfo>> _flushMeshUpdateCallbacks = new List<Callback<FlushInfo>>(16);
	private Queue<ITerrainModificationSource> _modificators = new Queue<ITerrainModificationSource>();
	private Queue<WuTerrainChange> _clientModifications = new Queue<WuTerrainChange>();
	private List<IVoxelModificationLock> _pendingLocks = new List<IVoxelModificationLock>();
	private TerrainModification _scratchBatch = new TerrainModification();
	private PendingFlush _pending = new PendingFlush();
	private float _tLastModification;
	private bool[] _skipMaskScratch;
	private TerrainChunk[] _chunksScratch;
	private Action<IVoxelModificationLock> _addLockToken;

	public ITerrainModificationInterface() {
		_addLockToken = AddLockToken;
	}

	private void AddLockToken(IVoxelModificationLock token) {
		_pendingLocks.Add(token);
	}

	public void Initialize(WorldEngine engine, TerrainProcessor terrainProcessor) {
		_engine = engine;
		_terrainProcessor = terrainProcessor;
	}

	public void AddMeshUpdateCallback(Callback<FlushInfo> cb) {
		for (int i = 0; i < _flushMeshUpdateCallbacks.Count; ++i) {
			if (_flushMeshUpdateCallbacks[i].Equals(cb)) {
				return;
			}
		}
		_flushMeshUpdateCallbacks.Add(cb);
	}

	public void EnqueueModificationGenerator(ITerrainModificationSource generator) {
		_modificators.Enqueue(generator);
	}

	public void AddTerrainChange(WuTerrainChange clientTerrainChange) {
		// Retained here and released in FlushClient once its changes are applied.
		clientTerrainChange.Retain();
		_clientModifications.Enqueue(clientTerrainChange);
	}

	/// <summary>
	/// Reused for every dispatch; Done is false from DispatchFlushCommon until OnMeshesUpdated
	/// runs.
	/// </summary>
	private class PendingFlush : IVoxelModificationLock {
		public FlushInfo Flush;
		public bool Done;
		public List<Callback<FlushInfo>> MeshUpdateCallbacks = new List<Callback<FlushInfo>>(16);

		bool IVoxelModificationLock.IsReleased {
			get {
				return Done;
			}
		}

		public void ExecuteMeshUpdatedCallbacks() {
			for (int i = 0; i < MeshUpdateCallbacks.Count; ++i) {
				try {
					// Each callback is isolated, so one exception is logged and the remaining
					// callbacks still run.
					MeshUpdateCallbacks[i].Invoke(Flush);
				}
				catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		public static Action<object> OnMeshesUpdated = self => {
			var pending = (PendingFlush)self;
			pending.ExecuteMeshUpdatedCallbacks();
			// Returns the flush to the pool before Done becomes true, so the next Update cannot
			// begin a new flush while this one is still referenced here.
			FlushInfo.FreeFlush(pending.Flush);
			pending.Flush = null;
			pending.MeshUpdateCallbacks.Clear();
			pending.Done = true;
		};

	}

	private void Update() {

		if (g.IsCleaningUp) {
			return;
		}

		// variable soll dafür sorgen dass 30ms abgewartet werden bevor flushs durchgeführt werden
		if (Time.time - _tLastModification < 0.03) {
			return;
		}

		// Wait until all locks are released
		for (int i = 0; i < _pendingLocks.Count;) {
			// Released locks are dropped by swapping in the last entry. The first unreleased lock
			// found stops the whole frame's flush.
			if (_pendingLocks[i].IsReleased) {
				_pendingLocks.RemoveAtViaEndSwap(i);
			}
			else {
				return;
			}
		}

		if (g.IsMaster) {
			FlushMaster();
		}
		else {
			FlushClient();
		}

		// Listeners may register new locks through AddLockToken, and the next Update waits on
		// them.
		OnAcquireDataLock(_addLockToken);
		_tLastModification = Time.time;
	}

	private void FlushMaster() {

		var flush = FlushInfo.AllocateFlush(FlushInfoOrigin.TerrainModification);
		// Returns false when no generators were queued or no voxel actually changed; the unused
		// flush goes back to the pool.
		if (!ProcessPendingVoxelModifications(flush)) {
			FlushInfo.FreeFlush(flush);
			return;
		}

		DispatchFlushCommon(flush);
		WuTerrainChange.FireFrom(flush);
	}

	private void FlushClient() {

		if (_clientModifications.Count == 0) {
			return;
		}

		var flush = FlushInfo.AllocateFlush(FlushInfoOrigin.TerrainModification);
		while (_clientModifications.Count > 0) {

			var clientModification = _clientModifications.Dequeue();
			var changes = clientModification.Changes.GetData();

			// i walks the chunk delimiters, and k is the running offset into changes where the
			// current delimiter's voxels start. Delimiters for one block are expected to be
			// consecutive.
			for (int i = 0, k = 0; i < clientModification.ChunkDelimiters.Count; ) {

				var blockCoordinates = clientModification.ChunkDelimiters[i].BlockCoordinates;
				var block = _engine.GetBlockFromCoordinates(blockCoordinates);
				if (block == null) {
					// When the block is not available, k still advances past the skipped counts so
					// later chunks read the right slice. For example, with counts 3 and 2 for a
					// missing block followed by 4 for a loaded one, the loaded chunk reads changes
					// 5 to 8.
					for (; i < clientModification.ChunkDelimiters.Count && blockCoordinates == clientModification.ChunkDelimiters[i].BlockCoordinates; ++i) {
						k += clientModification.ChunkDelimiters[i].Count;
					}
					continue;
				}

				for (; i < clientModification.ChunkDelimiters.Count && blockCoordinates == clientModification.ChunkDelimiters[i].BlockCoordinates; ++i) {

					var chunk = new TerrainChunk(block, clientModification.ChunkDelimiters[i].ChunkId);
					var data = block.Voxels.GetChunkDataOrAllocate(chunk.ChunkId);
					int chunkInfoIndex = flush.GetChunkInfoIndex(chunk);

					var firstVoxel = k;
					var lastVoxel = clientModification.ChunkDelimiters[i].Count + k;
					while (firstVoxel < lastVoxel) {
						var voxelId = changes[firstVoxel].VoxelId;
						var removedVoxel = data[voxelId];
						var suggestedChange = new ByteData(changes[firstVoxel].Type, changes[firstVoxel].Volume);
						data[voxelId] = suggestedChange;
						// User data is always 0 for edits coming from the network.
						flush.PerChunk[chunkInfoIndex].AddVoxelInfo(voxelId, removedVoxel.Type, suggestedChange.Type, removedVoxel.Volume, suggestedChange.Volume, 0);

						++firstVoxel;
					}
					// Bounds come from the message instead of being derived from each voxel.
					flush.PerChunk[chunkInfoIndex].BoundsMin = clientModification.ChunkDelimiters[i].BoundsMin;
					flush.PerChunk[chunkInfoIndex].BoundsMax = clientModification.ChunkDelimiters[i].BoundsMax;

					k += clientModification.ChunkDelimiters[i].Count;
				}
			}
			clientModification.Release();
		}
		if (flush.Count > 0) {
			DispatchFlushCommon(flush);
		}
		else {
			FlushInfo.FreeFlush(flush);
		}
	}

	private void DispatchFlushCommon(FlushInfo flush) {

		_pending.Done = false;
		_pending.Flush = flush;
		// Callbacks added before this point go with this flush, and later additions start from the
		// emptied list.
		Swapper.Swap(ref _pending.MeshUpdateCallbacks, ref _flushMeshUpdateCallbacks);
		_flushMeshUpdateCallbacks.Clear();

		_terrainProcessor.RebuildFlushedMeshes(flush, new Callback(PendingFlush.OnMeshesUpdated, _pending));
		OnFlushVoxels(flush);
		// Makes the next Update wait until OnMeshesUpdated marks this flush done.
		_pendingLocks.Add(_pending);
	}

	private bool ProcessPendingVoxelModifications(FlushInfo flush) {

		if (_modificators.Count == 0) {
			return false;
		}

		while (_modificators.Count > 0) {

			var generator = _modificators.Dequeue();
			// A generator may fill the shared scratch batch or return its own; the scratch batch
			// is cleared for the next generator, while an external batch is handed back through
			// OnProcessedBatch.
			TerrainModification batch = generator.GenerateBatch(_scratchBatch);
			ProcessVoxelBatch(batch, 0, batch.Count, ref _skipMaskScratch, ref _chunksScratch, flush);
			if (ReferenceEquals(_scratchBatch, batch)) {
				_scratchBatch.Clear();
			}
			else {
				// If it's an external list, call the completion callback.
				generator.OnProcessedBatch(batch);
			}
		}
		return flush.Count > 0;
	}

	private void ProcessVoxelBatch(TerrainModification batch, int begin, int end, ref bool[] skipMaskScratch, ref TerrainChunk[] chunkScratch, FlushInfo flush) {

		if (begin >= end) {
			return;
		}

		// Scratch arrays only grow, to at least end entries, and are kept for later batches.
		if (chunkScratch == null || chunkScratch.Length < end) {
			if (chunkScratch != null) {
				Array.Clear(chunkScratch, 0, chunkScratch.Length);
				Allocator.FreeArray(chunkScratch);
			}
			chunkScratch = Allocator.MallocArray<TerrainChunk>(end);
		}
		if (skipMaskScratch == null || skipMaskScratch.Length < end) {
			if (skipMaskScratch != null) {
				Allocator.FreeArray(skipMaskScratch);
			}
			skipMaskScratch = Allocator.MallocArray<bool>(end);
		}

		// Only the range in use is reset, since Pvb_Apply reads the mask to skip entries.
		Array.Clear(skipMaskScratch, begin, end - begin);
		ProcessVoxelBatch(batch, begin, end, skipMaskScratch, chunkScratch, flush);
	}

	private void ProcessVoxelBatch(TerrainModification modifications, int begin, int end, bool[] skipMask, TerrainChunk[] chunks, FlushInfo flush) {
		var blocks = modifications._block;
		var coords = modifications._coords;
		Pvb_Cull(_engine.Informations, blocks, coords, skipMask, begin, end);
		for (int i = begin; i < end; ++i) {
			if (skipMask[i]) continue;
			// Runs after culling, so coordinates are already local to the block that owns them.
			chunks[i] = blocks[i].GetSafeChunkFromVoxel(coords[i].x, coords[i].y, coords[i].z);
			if (!chunks[i].IsValid) skipMask[i] = true;
		}
		Pvb_Apply(blocks, coords, chunks, modifications._voxelVolume, modifications._voxelType, modifications._modType, skipMask, modifications._userData, begin, end, flush);
	}

	private static void Pvb_Cull(TerrainInformation tinfo, TerrainBlock[] blocks, TerrainModification.Coordinate[] coords, bool[] skipMask, int begin, int end) {
		for (int i = begin; i < end; ++i) {
			if (skipMask[i]) continue;
			int x = coords[i].x, y = coords[i].y, z = coords[i].z;
			// GetAroundBlock adjusts x, y and z in place to the neighbouring block's local
			// coordinates; a null result means no such block, so the entry is skipped.
			var nblock = blocks[i].GetAroundBlock(ref x, ref y, ref z);
			if (nblock == null) {
				skipMask[i] = true;
			}
			else if (nblock != blocks[i]) {
				// Rewrites the batch arrays themselves, narrowing coordinates to short.
				coords[i].x = (short)x;
				coords[i].y = (short)y;
				coords[i].z = (short)z;
				blocks[i] = nblock;
			}
		}
	}

	private static void Pvb_Apply(TerrainBlock[] blocks, TerrainModification.Coordinate[] coords, TerrainChunk[] chunks, float[] volumes, byte[] types, VoxelModificationType[] modTypes, bool[] skipMask, ushort[] userdatas, int begin, int end, FlushInfo flush) {
		var chunkSize = blocks[0].Information.VoxelsPerChunk;
		for (int i = begin; i < end; ++i) {

			if (skipMask[i]) continue;
			var modType = modTypes[i];

			var voxelsOfChunk = blocks[i].Voxels.GetChunkDataOrAllocate(chunks[i].ChunkId);
			var localCoords = TerrainInformation.ChunkLocalFromBlockLocalVoxel(coords[i].x, coords[i].y, coords[i].z);
			var voxelId = TerrainInformation.VoxelIdFromChunkLocalCoord(localCoords.x, localCoords.y, localCoords.z);

			var oldVoxel = voxelsOfChunk != null ? voxelsOfChunk[voxelId] : new ByteData();
			var saveNewOldType = oldVoxel.Type;
			var newType = saveNewOldType;
			int oldVolume = oldVoxel.Volume;
			int newVolume = oldVolume;
			int saveNewOldVolume = oldVolume;

			switch (modType) {
				case VoxelModificationType.REMOVE_VOLUME:
					// Float volumes scale by 127.5 and truncate, so 1.0 becomes 127 and 0.5
					// becomes 63. For example, ADD_VOLUME of 0.5 on a stored 100 gives 163.
					newVolume = saveNewOldVolume - (int)(volumes[i] * 127.5f);
					break;
				case VoxelModificationType.SET_TYPE:
					newType = types[i];
					break;
				case VoxelModificationType.SET_VOLUME:
					newVolume = (int)(volumes[i] * 127.5f);
					break;
				case VoxelModificationType.ADD_VOLUME:
					newVolume = saveNewOldVolume + (int)(volumes[i] * 127.5f);
					break;
				case VoxelModificationType.SET_TYPE_IF_TYPE:
					if (saveNewOldType == types[i]) {
						// For this mode, the new type is taken from the volume slot cast to byte.
						newType = (byte)volumes[i];
					}
					break;
				case VoxelModificationType.NETWORK:
				case VoxelModificationType._DOES_NOT_REQUIRE_LOAD_FIRST:
					newType = types[i];
					newVolume = (int)(127.5f * volumes[i]);
					break;
				case VoxelModificationType.SET_TYPE_ADD_VOLUME:
					newVolume = saveNewOldVolume + (int)(volumes[i] * 127.5f);
					newType = types[i];
					break;
				case VoxelModificationType.SET_TYPE_REMOVE_VOLUME:
					newVolume = saveNewOldVolume - (int)(volumes[i] * 127.5f);
					newType = types[i];
					break;
				case VoxelModificationType.REMOVE_VOLUME_IF_TYPE:
					if (saveNewOldType == types[i]) {
						newVolume = saveNewOldVolume - (int)(volumes[i] * 127.5f);
					}
					break;
				case VoxelModificationType.ADD_VOLUME_IF_TYPE:
					if (saveNewOldType == types[i]) {
						newVolume = saveNewOldVolume + (int)(volumes[i] * 127.5f);
					}
					break;
				case VoxelModificationType.SET_TYPE_ADD_VOLUME_IF_EMPTY:
					if (saveNewOldType == 0) {
						newVolume = saveNewOldVolume + (int)(volumes[i] * 127.5f);
						newType = types[i];
					}
					break;
				case VoxelModificationType.SET_TYPE_ADD_VOLUME_IF_EMPTY_OR_EQUAL:
					if (saveNewOldType == 0 || saveNewOldType == types[i]) {
						newVolume = saveNewOldVolume + (int)(volumes[i] * 127.5f);
						newType = types[i];
					}
					break;
			}

			// A volume at or below zero empties the voxel and resets its type to 0; anything above
			// 255 is capped at 255.
			if (newVolume <= 0) {
				newVolume = 0;
				newType = 0;
			}
			else if (newVolume > 255) {
				newVolume = 255;
			}

			// Edits that leave both type and volume unchanged are neither written nor recorded.
			if (newVolume == saveNewOldVolume && newType == saveNewOldType) {
				skipMask[i] = true;
				continue;
			}

			if (voxelsOfChunk == null) {
				voxelsOfChunk = blocks[i].Voxels.GetChunkDataOrAllocate(chunks[i].ChunkId);
			}
			voxelsOfChunk[voxelId] = new ByteData(newType, (byte)newVolume);
			int chunkIndex = flush.GetChunkInfoIndex(chunks[i]);
			flush.PerChunk[chunkIndex].AddVoxelInfo(voxelId,
				saveNewOldType, newType,
				(byte)saveNewOldVolume, (byte)newVolume,
				userdatas[i]);
			// Bounds grow in chunk-local coordinates.
			flush.PerChunk[chunkIndex].UpdateBounds(localCoords);
		}
	}
}
