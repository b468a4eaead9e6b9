/*
 * Works out an actor's water state from voxel terrain and physics raycasts. UpdateInfo fills a
 * fresh SwimInfo in two passes. First it samples the voxel half a meter above the actor root and
 * scans upward through fluid to find the surface. Then, only when in water, it casts down to find
 * the bottom. WaterDepth, the surface minus the bottom, is what ShouldSwim tests. The static
 * lastWaterLevel is shared by every caller: UpdateInfo writes it whenever fluid is found and
 * reuses it otherwise, and CalculateHeight falls back to it when there is no block.
 */
using TerrainEngine;
using UnityEngine;

namespace ylands {
	public struct SwimInfo {
		/// <summary>
		/// Depth limit in meters: water 1.3 deep or shallower never counts as swimming or
		/// belly-deep.
		/// </summary>
		public const float SWIM_DEPTH = 1.3f;

		public bool bInWater;
		public bool bAboveWater;

		public float WaterSurfaceLevel;
		public float WaterBottomLevel;

		/// <summary>
		/// Water depth in Meter
		/// </summary>
		public float WaterDepth {
			get {
				// For example, a surface at 10.6 and a bottom at 8.0 give 2.6, which is over
				// SWIM_DEPTH.
				return WaterSurfaceLevel - WaterBottomLevel;
			}
		}

		public bool ActorBellyInWater {
			get {
				return bInWater && WaterDepth > SWIM_DEPTH;
			}
		}

		public bool ShouldSwim(Vector3 relPosition) {
			// The surface must also be above the given position's height, so a point above the
			// water never swims.
			return WaterDepth > SWIM_DEPTH && bInWater && WaterSurfaceLevel > relPosition.y;
		}

		/// <summary>
		/// Static, so one value is shared by all actors and by both UpdateInfo and CalculateHeight.
		/// </summary>
		static float lastWaterLevel;

		public static void UpdateInfo(TerrainEngine.WorldEngine engine, Vector3 actorRootPosition, out SwimInfo outWaterInfo) {
			TerrainEngine.VoxelPalette palette = engine.Palette;
			outWaterInfo = new SwimInfo();

			// Sampling 0.5 above the root keeps the test voxel off the ground the actor stands on.
			Vector3 actorPosition = actorRootPosition + Vector3.up*0.5f;
			TerrainEngine.TerrainBlock block = engine.GetBlockFromWorldPosition(actorPosition);
			if(block != null) {
				VectorI3 voxelCoord = block.GetVoxelFromWorldPosition(actorPosition);
				float volume = 0f;
				byte voxelType = 0;
				block.GetByteAndFloat(voxelCoord.x, voxelCoord.y, voxelCoord.z, ref voxelType, ref volume, true);
				// get water info for the blocks below
				if(palette.GetType(voxelType) == VoxelTypes.TRANSLUCENT || volume<0.01f) {
					// Walks down until a voxel with more than 0.2 volume is fluid (bAboveWater
					// true) or opaque (false); it stops without a result once GetByteAndFloat
					// reports failure.
					int y = voxelCoord.y;
					while(true) {
						--y;
						if(!block.GetByteAndFloat(voxelCoord.x, y, voxelCoord.z, ref voxelType, ref volume, false))
						{ break; }
						if(volume>0.2f) {
							if(palette.GetType(voxelType)==VoxelTypes.FLUID) { outWaterInfo.bAboveWater = true; break; }
							if(palette.GetType(voxelType)==VoxelTypes.OPAQUE) { outWaterInfo.bAboveWater = false; break; }
						}
					}
				}

				// Water is detected by the voxel one above the sample point, not by the sample
				// itself.
				VoxelTypes valueUp = TerrainUtil.GetVoxelType(block, new VectorI3(voxelCoord.x, voxelCoord.y+1, voxelCoord.z), false);
				if(valueUp == VoxelTypes.FLUID) {
					outWaterInfo.bInWater = true;

					// Get top voxel of water
					{
						int y = voxelCoord.y;
						while(TerrainUtil.GetVoxelType(block, new VectorI3(voxelCoord.x, ++y, voxelCoord.z), false) == VoxelTypes.FLUID);
						// The loop stops on the first non-fluid voxel, so one step back lands on
						// the top fluid voxel.
						--y;
						outWaterInfo.WaterSurfaceLevel = TerrainEngine.TerrainSurfaceUtility.GetTopWorldPosition(block, voxelCoord.x, y, voxelCoord.z, false).y+0.6f;
					}
					lastWaterLevel = outWaterInfo.WaterSurfaceLevel;
				} else {
					// Without fluid above, the surface keeps the last known level rather than a
					// fresh value.
					outWaterInfo.WaterSurfaceLevel = lastWaterLevel;
					outWaterInfo.bInWater = false;
					outWaterInfo.bAboveWater = true;
				}
			}

			// Get distance to bottom
			outWaterInfo.WaterBottomLevel = -999999;
			// Outside water the bottom stays at -999999; ShouldSwim is still false because
			// bInWater is false.
			if(outWaterInfo.bInWater) {
				Vector3 pos = actorRootPosition + Vector3.up * 2.0f;
				RaycastHit hitInfo;
				// The ray starts 2 m above the root and reaches 100 m against terrain and building
				// layers; the voxel raycast runs only when this misses.
				if(Physics.Raycast(new Ray(pos, Vector3.down), out hitInfo, 100, g.Constant.LayerTerrainMask | g.Constant.LayerBuildingsMask)) {
					outWaterInfo.WaterBottomLevel = hitInfo.point.y;
				} else {
					TerrainEngine.VoxelRaycastHit resultTerrain = new TerrainEngine.VoxelRaycastHit();
					if(TerrainEngine.TerrainRaycaster.Raycast(engine, new Ray(pos, Vector3.down), 100, ref resultTerrain, 0.5f, false)) {
						outWaterInfo.WaterBottomLevel = TerrainEngine.TerrainSurfaceUtility.GetWorldPosition(resultTerrain.Block, resultTerrain.x, resultTerrain.y, resultTerrain.z, true).y;
					}
				}
			}
		}

		public float CalculateHeight(TerrainEngine.WorldEngine engine, Vector3 positionInWater) {
			Vector3 actorPosition = positionInWater + Vector3.up*0.5f;
			TerrainEngine.TerrainBlock block = engine.GetBlockFromWorldPosition(actorPosition);
			if(block == null) {
				return lastWaterLevel;
			}
			VectorI3 voxelCoord = block.GetVoxelFromWorldPosition(actorPosition);
			int y = 0;
			if(block != null) {
				int maxY = engine.Informations.VoxelCountY;

				// Get top voxel of water
				y = voxelCoord.y;
				while(TerrainUtil.GetVoxelType(block, new VectorI3(voxelCoord.x, ++y, voxelCoord.z), false) == VoxelTypes.FLUID && y < maxY);
				// Same upward scan as UpdateInfo, capped at the world's vertical voxel count.
				--y;
			}
			return TerrainEngine.TerrainSurfaceUtility.GetTopWorldPosition(block, voxelCoord.x, y, voxelCoord.z, false).y+0.6f;
		}
	}
}
