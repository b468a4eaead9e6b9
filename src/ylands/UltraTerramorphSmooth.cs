/*
 * Terraforming modifier that smooths the terrain surface column by column. Init must run first: it
 * records one surface height per x,z column over the box widened by one voxel. TerramorphVoxel
 * then pulls each column toward a weighted average of its neighbours' heights and queues
 * SET_VOLUME changes for the voxels between the old and new surface. A height is the top solid
 * voxel's index plus its stored volume, and the code treats a volume of 2 as a full voxel.
 */
using System;
using UnityEngine;

namespace ylands {
	internal class UltraTerramorphSmooth : IUltraTerramorphVoxel {
		private const float PRECISION_DELTA = 0.01f;
		/// <summary>
		/// Marks a column where no surface was found; GetTargetHeight skips it and TerramorphVoxel
		/// leaves that column alone.
		/// </summary>
		private const float NoTerrainValue = -1000.0f;
		/// <summary>
		/// Indexed by column minus m_voxelOffset, the widened box's lower corner in x and z.
		/// </summary>
		private float[,] m_voxelHeights;
		private VectorI2 m_voxelOffset;
		private const int sampling = 1;
		
		public UltraTerramorphSmooth() {
		}

		private float GetHeight(int x, int z) {
			return m_voxelHeights[x - m_voxelOffset.x, z - m_voxelOffset.y];
		}

		private float GetSmoothNoise(int x, int z) {
			return TerrainEngine.PerlinSimplexNoise.noise(x * 2.0f, 0.1f, z * 2.0f) / 15.0f;
		}
		
		///
		/// y0 y1 y2
		/// y3 y4 y5
		/// y6 y7 y8
		///
		private float GetTargetHeight(int x, int z) {
			// Weights the 3x3 neighbourhood: 4 for the centre, 2 for each edge and 1 for each
			// diagonal, skipping missing columns. For example, a centre of 10 and four edges of 11
			// with no diagonals give (40 + 88) / 12 = 10.67. Init widens the box so the neighbours
			// of every voxel in the original box stay in range. A read outside the array is caught
			// and logged, leaving a partial sum.
			float value = 0.0f;
			float samples = 0.0f;
			try {

				if (m_voxelHeights[x - m_voxelOffset.x, z - m_voxelOffset.y] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x, z - m_voxelOffset.y] * 4.0f;
					samples += 4.0f;
				}
				if (m_voxelHeights[x - m_voxelOffset.x + 1, z - m_voxelOffset.y] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x + 1, z - m_voxelOffset.y] * 2.0f;
					samples += 2.0f;
				}
				if (m_voxelHeights[x - m_voxelOffset.x, z - m_voxelOffset.y + 1] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x, z - m_voxelOffset.y + 1] * 2.0f;
					samples += 2.0f;
				}

				if (m_voxelHeights[x - m_voxelOffset.x - 1, z - m_voxelOffset.y] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x - 1, z - m_voxelOffset.y] * 2.0f;
					samples += 2.0f;
				}
				if (m_voxelHeights[x - m_voxelOffset.x, z - m_voxelOffset.y - 1] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x, z - m_voxelOffset.y - 1] * 2.0f;
					samples += 2.0f;
				}
				
				// diagonal
				if (m_voxelHeights[x - m_voxelOffset.x + 1, z - m_voxelOffset.y - 1] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x + 1, z - m_voxelOffset.y - 1];
					samples += 1.0f;
				}
				if (m_voxelHeights[x - m_voxelOffset.x + 1, z - m_voxelOffset.y + 1] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x + 1, z - m_voxelOffset.y + 1];
					samples += 1.0f;
				}
				if (m_voxelHeights[x - m_voxelOffset.x - 1, z - m_voxelOffset.y + 1] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x - 1, z - m_voxelOffset.y + 1];
					samples += 1.0f;
				}
				if (m_voxelHeights[x - m_voxelOffset.x - 1, z - m_voxelOffset.y - 1] != NoTerrainValue) {
					value += m_voxelHeights[x - m_voxelOffset.x - 1, z - m_voxelOffset.y - 1];
					samples += 1.0f;
				}
			} catch (Exception) {
				Debug.Log(x + " " + z);
			}
			// TerramorphVoxel ignores this result when the centre column is missing, so wherever
			// it is used, samples is at least 4.
			return value / samples;
		}

		/// <summary>
		/// Scans down from y for the first non-empty voxel type, returning 0 if the column is empty
		/// all the way down to 0.
		/// </summary>
		private byte GetTargetType(TerrainEngine.TerrainBlock block, int x, int y, int z) {
			byte type = 0;
			while (type == 0 && y >= 0) {
				type = block.GetByte(x, y--, z);
			}

			return type;
		}

		public override void TerramorphVoxel(TerrainModification queue, TerrainEngine.TerrainBlock Block, int x, int y, int z, byte originType, byte type, float volumeModificator, TransientPlayerId instigator, UltraTerraformingInfo info, bool onBorder) {
			float targetHeight = GetTargetHeight(x, z);
			float height = GetHeight(x, z);
			if (height == NoTerrainValue) {
				return;
			}
			// Border voxels move only half way, so height 4 with target 6 gives 5.
			float hahaModifier = onBorder ? 0.5f : 1.0f;
			targetHeight = (targetHeight - height) * hahaModifier + height;
			int min = (int)height;
			int max = (int)targetHeight;
			float lastY = (float)(targetHeight % 1.0f);

			var targetType = type;
			// Type 0 keeps the column's own material, the first non-empty type at or below the old
			// surface.
			if (type == 0) {
				targetType = GetTargetType(Block, x, (int)height, z);
			}

			var flags = (VoxelModificationFlags.DISINTEGRATE_VOXEL_OBJECTS);
			var payload = new VoxelModificationPayload() {PlayerInstigator = instigator, Flags = flags };

			// Raising from height 5.3 to target 7.6, for example, sets voxel 5 to 2, voxel 6 to
			// 1.6 and voxel 7 to 0.6. A change within PRECISION_DELTA queues nothing.
			if (targetHeight > height + PRECISION_DELTA) {
				// is super important not to call GetTargetType each time
				for (; min < max; ++min) {
					queue.Add(new TerrainEngine.VoxelPoint(Block, x, min, z, targetType, min - max == -1 ? 1.0f + lastY : 2f, VoxelModificationType.SET_VOLUME, payload._rawView));
				}
				queue.Add(new TerrainEngine.VoxelPoint(Block, x, min, z, targetType, lastY, VoxelModificationType.SET_VOLUME, payload._rawView));
			} else if (targetHeight < height - PRECISION_DELTA) {
				for (; min > max; --min) {
					queue.Add(new TerrainEngine.VoxelPoint(Block, x, min, z, targetType, 0.0f, VoxelModificationType.SET_VOLUME, payload._rawView));
				}
				queue.Add(new TerrainEngine.VoxelPoint(Block, x, min, z, targetType, lastY, VoxelModificationType.SET_VOLUME, payload._rawView));
				queue.Add(new TerrainEngine.VoxelPoint(Block, x, min - 1, z, targetType, lastY + 1f, VoxelModificationType.SET_VOLUME, payload._rawView));
				queue.Add(new TerrainEngine.VoxelPoint(Block, x, min - 2, z, targetType, 2f, VoxelModificationType.SET_VOLUME, payload._rawView));
			}
			
		}
		
		private float GetSolidVolume(TerrainEngine.TerrainBlock block, int x, int y, int z) {
			var type = (byte)0;
			var volume = 0.0f;
			block.GetByteAndFloat(x, y, z, ref type, ref volume);
			// An empty type counts as no volume, whatever float is stored.
			if (type == 0) return 0.0f;
			return volume;
		}

		public override void Init(TerrainEngine.TerrainBlock Block, VectorI3 min, VectorI3 max, UltraTerraformingInfo info) {
			// Widens the box by one voxel in x and z so GetTargetHeight can read each neighbour.
			min.x--;
			min.z--;
			max.x++;
			max.z++;
			
			if (m_voxelHeights == null || (max.x - min.x) != m_voxelHeights.GetLength(0) || (max.z - min.z) != m_voxelHeights.GetLength(1)) {
				m_voxelHeights = new float[max.x - min.x, max.z - min.z];
			}
			
			m_voxelOffset = new VectorI2(min.x, min.z);

			int y = min.y;
			for (int x3 = min.x; x3 < max.x; x3++) {
				for (int z3 = min.z; z3 < max.z; z3++) {
					float volume = GetSolidVolume(Block, x3, y, z3);
					int surfaceY = y;
					// At or below the surface, climb until a voxel and the one above it are both
					// near empty, then step back to the last solid voxel.
					if (volume > 1.99f || GetSolidVolume(Block, x3, surfaceY+1, z3) > 0.01f) {
						do {
							volume = GetSolidVolume(Block, x3, ++surfaceY, z3);
						} while (volume > 0.01f || GetSolidVolume(Block, x3, surfaceY+1, z3) > 0.01f);
						--surfaceY;
						volume = GetSolidVolume(Block, x3, surfaceY, z3);
					} else if (volume < 0.01f || GetSolidVolume(Block, x3, surfaceY-1, z3) < 0.01f) {
						volume = 1.0f;
						do {
							volume = GetSolidVolume(Block, x3, --surfaceY, z3);
							if (!(volume < 0.01f || GetSolidVolume(Block, x3, surfaceY-1, z3) < 0.01f)) {
								break;
							}
						} while (surfaceY >= 0);
					}
					if (surfaceY < 0) m_voxelHeights[x3 - min.x, z3 - min.z] = NoTerrainValue;
					else m_voxelHeights[x3 - min.x, z3 - min.z] = (float)surfaceY + volume;
				}
			}
		}
		
		/// <summary>
		/// BatchGenerator skips voxels near players for this modifier.
		/// </summary>
		public override bool CanModifyTerrainNearPlayer() {
			return false;
		}
	}
}
