using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands;
using ylands.gui;

namespace ylands {
public static class WorldLoadUtility {

	/// <summary>
	/// Loads terrain first, then entities, updating the loading-screen stage for each.
	/// </summary>
	public static IEnumerator AwaitWorldLoad_Client(MonoBehaviour coroHost, GameState state, PlayerAreaOfInterest locus) {
		// do a violent cut in this case, as we are guaranteed to be the first GameState simply
		// waiting on loading blocks
		var initialBlocks = GetInitialBlockLoadSet(locus.Position);
		// Pins the locus to exactly these blocks until the terrain is built.
		locus.OverrideBlocks = initialBlocks;
		var loadBlocks = initialBlocks;
		
		// steps: first wait for blocks to be fully built on the clients
		// then wait for entities to ready themselves
		
		var blockBuildProgress = new Box<float>(0);
		YGUILoadingScreen.SetLoadingProgressStage(
			"loadingScreen.buildingTerrain".LocalizeBase(),
			() => blockBuildProgress.value);
		yield return coroHost.StartCoroutine(WaitForBlockBuildCoro(state, loadBlocks, null, blockBuildProgress));

		// for optimization, let only "active" blocks trigger entity loading
		locus.OverrideBlocks = null;
		
		// start polling for entity load state downloading
		BlockLoadProgressObserver observer;
		// Must precede the progress stage below. WaitForEntityLoadCoro assigns observer before it
		// returns, so the lambda sees it.
		var coro = coroHost.StartCoroutine(WaitForEntityLoadCoro(state, loadBlocks, out observer, null));
		
		YGUILoadingScreen.SetLoadingProgressStage(
			"loadingScreen.processingYlandEntities".LocalizeBase(),
			() => observer.ProgressEstimate);
		
		yield return coro;
	}
	
	public static IEnumerator AwaitWorldLoad_Server(MonoBehaviour coroHost, GameState state, LongSet blocksToWaitFor, Action onBuildDone, Action onEntitiesDone) {
		yield return coroHost.StartCoroutine(WaitForBlockBuildCoro(state, blocksToWaitFor, onBuildDone, new Box<float>(0)));
		BlockLoadProgressObserver dummy;
		yield return coroHost.StartCoroutine(WaitForEntityLoadCoro(state, blocksToWaitFor, out dummy, onEntitiesDone));
	}
	
	/// <summary>
	/// Returns packed block coordinates. In production this is a 5x5 grid around the locus, doubled
	/// below when the voxel y is under 64.
	/// </summary>
	public static LongSet GetInitialBlockLoadSet(Vector3 position) {
		// calculate a set of blocks the client should load in a spread out fashion, so that the player doesn't
		// start at an ugly border
		var locusBlock = TerrainEngine.TerrainInformation.GetBlockFromWorldPositionStatic(position);
		var locusVoxel = TerrainEngine.TerrainInformation.GetVoxelFromWorldPositionStatic(position);
				
		var initialBlocks = new List<VectorI3> ();
		
		if(CvarLoadMinimumBlocks.Value) {
		
			// This path returns early and skips the lower-layer duplication.
			LongSet activeBlocks = new LongSet(initialBlocks.Count);
			LocusAreaOfInterest.GetActiveBlocks(TerrainEngine.TerrainInformation.Instance,position, 1, false, true, activeBlocks);
			return activeBlocks;
		
		}
		else if (Application.isEditor) {
			// basically that would be 1-4 cross-shaped blocks, but we choose one per direction
			initialBlocks.Add(locusBlock);
			// Adds one neighbour per axis, chosen by which edge the voxel is near. A value from 32
			// to 96 adds none.
			if (locusVoxel.x < 32) {
				initialBlocks.Add(new VectorI3(locusBlock.x-1, locusBlock.y, locusBlock.z));
			} else if (locusVoxel.x > 96) {
				initialBlocks.Add(new VectorI3(locusBlock.x+1, locusBlock.y, locusBlock.z));
			}
			if (locusVoxel.z < 32) {
				initialBlocks.Add(new VectorI3(locusBlock.x, locusBlock.y, locusBlock.z-1));
			} else if (locusVoxel.z > 96) {
				initialBlocks.Add(new VectorI3(locusBlock.x, locusBlock.y, locusBlock.z+1));
			}
			
			// fill up the diagonal if the player starts in a corner, to make sure there are at
			// least three blocks generated around.
			if (initialBlocks.Count == 3) {
				var addon = locusBlock;
				addon.x = initialBlocks[1].x;
				addon.z = initialBlocks[2].z;
				initialBlocks.Add(addon);
			}
		} else {
			// in production, take the full 5x5
			for (int i = -2; i <= 2; ++i) {
				for (int j = -2; j <= 2; ++j) {
					var addon = locusBlock;
					addon.x += i;
					addon.z += j;
					initialBlocks.Add(addon);
				}
			}
		}
		
		// add a duplicate set of blocks to make sure cliffs that we slope near are there (this
		// is really a hack, I know - but the proper solution set for this would be to get all
		// dependent blocks needed for the sloping algorithm which would reach two blocks further
		// out)
		if (locusVoxel.y < 64) {
			int i, n;
			// n is fixed up front so appended blocks are not duplicated again. For example, 25
			// blocks become 50.
			for (i = 0, n = initialBlocks.Count; i < n; ++i) {
				VectorI3 duplicateBlockPos = initialBlocks[i];
				duplicateBlockPos.y--;
				initialBlocks.Add(duplicateBlockPos);
			}
		}
		
		LongSet packedSet = new LongSet(initialBlocks.Count);
		foreach (var initial in initialBlocks) {
			packedSet.Add(TerrainEngine.BlockCoordinatePacker.Pack(initial));
		}
		return packedSet;
	}
	
	public static IEnumerator WaitForBlockBuildCoro(GameState state, LongSet blocksToWaitFor, Action onDone, Box<float> blockBuildProgress) {
		// wait by default for blocks to be loaded so we'll know whether they are bodiless or not and don't wrongly load rigid bodies
		while (state.World.Engine == null) {
			yield return null;
		}
		TerrainEngine.WorldEngine we = state.World.Engine;
		while (true) {
			int nBuiltBlocks = 0;
			foreach (var pos in blocksToWaitFor) {
				var blockInfo = we.GetBlockInfo(pos);
				if (blockInfo.CurrentState == TerrainEngine.WorldEngine.BlockState.Loaded) {
					nBuiltBlocks++;
				} else if (blockInfo.CurrentState == TerrainEngine.WorldEngine.BlockState.Built) {
					nBuiltBlocks += 2;
				}
			}
			
			// A Loaded block counts 1 and a Built block counts 2. Example: 4 blocks with 2 built
			// and 1 loaded give 5/8 = 0.625.
			blockBuildProgress.value = nBuiltBlocks / (blocksToWaitFor.Count * 2f);
			// An empty set counts as done at once.
			if (nBuiltBlocks == blocksToWaitFor.Count * 2) {
				// everything is built
				break;
			} else {
				yield return YieldersUtil.WaitForSeconds(0.3f);
			}
		}
		if (onDone != null) {
			onDone.Invoke();
		}
	}
	
	/// <summary>
	/// Not an iterator, so it runs eagerly and can fill the out parameter. The loop lives in the
	/// inner coroutine.
	/// </summary>
	public static IEnumerator WaitForEntityLoadCoro(GameState state, LongSet blocksToWaitFor, out BlockLoadProgressObserver observer, Action onDone) {
		List<WorldBlockData> blockDataSet = new List<WorldBlockData>();
		foreach (var pos in blocksToWaitFor) {
			blockDataSet.Add(state.World.GetBlockData(TerrainEngine.BlockCoordinatePacker.Unpack(pos), true));
		}
		
		var progressObserver = new BlockLoadProgressObserver(blockDataSet);
		observer = progressObserver;
		return WairForEntityLoadInternalCoro(progressObserver, onDone);
	}
	
	static IEnumerator WairForEntityLoadInternalCoro(BlockLoadProgressObserver progressObserver, Action onDone) {
		while (true) {
			progressObserver.Update();
			if (progressObserver.IsDone || progressObserver.ProgressEstimate >= 0.99f) {
				// rare, but may be useful, when items are loaded but not loading due to the contained building being say a research tube on the moon
				break;
			}
			yield return null;
		}
		if (onDone != null) {
			onDone.Invoke();
		}
	}
}
}
