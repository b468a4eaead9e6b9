/*
 * Keeps the explored-map image for a map item as RGBA colour arrays, one per map-texture block.
 * UpdateMapColors copies terrain colours from nearby blocks' MapBlockData into those arrays, and
 * UpdateMapAlphas reveals pixels around the player by raising alpha from a precomputed fall-off
 * table. Colour and reveal are kept separate: the colour pass writes only RGB and the reveal pass
 * writes only alpha. InitYMap must run first, because it sets the shared GUI map used for position
 * conversion and builds the alpha table. Only blocks marked as having visible data are saved, and
 * loading accepts several older layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Drawing;
using ylands.persistence;
using ylands.gui;
using static ylands.gui.g;

namespace ylands {
	public class YMap : PermanentModuleBase {
		[RequiresPrototypeFacets(typeof(ItemPrototype))]
		public class Prototype : EntityPrototypeFacet {
			/// <summary>
			/// Attaches a new, empty YMap module to each entity built from this prototype.
			/// </summary>
			public override void SetupInstance(Entity instance) {
				YMap mapModule = new YMap();
				instance.AddModuleUnchecked(mapModule);
			}
		}

		/// <summary>
		/// Keyed by the texture position's x and z from GetPositionInTexture, so several terrain
		/// blocks can write into one entry; each terrain block is tracked separately in
		/// mapBlockVersions.
		/// </summary>
		private Dictionary<VectorI2, BlockData> m_mapBlockDatas = new Dictionary<VectorI2, BlockData>();

		/// <summary>
		/// hasVisibleData is set after an alpha pass touches the block. mapBlockVersions maps a
		/// terrain block's x,z to the MapBlockVersion last copied in. colors holds TEXTURE_SIZE ×
		/// TEXTURE_SIZE pixels.
		/// </summary>
		private class BlockData {
			public bool hasVisibleData;
			public Dictionary<VectorI2, int> mapBlockVersions;
			public Color32[] colors;

			public BlockData() {
				mapBlockVersions = new Dictionary<VectorI2, int>();
			}

			public BlockData(Dictionary<VectorI2, int> mapBlockVersions, Color32[] colors) {
				this.mapBlockVersions = mapBlockVersions;
				this.colors = colors;
			}
		}

		/// <summary>
		/// Static and shared by all YMap instances; it is null until InitYMap sets it.
		/// </summary>
		private static CGUIMap m_GUIMap;

		private const int m_VoxelCountX = 128;
		private const int m_VoxelCountZ = 128;
		private const int BinaryFormatVersion = 4;
		/// <summary>
		/// One texture row of 256 pixels spans two 128-voxel-wide map fields, which is what the
		/// offset arithmetic below relies on.
		/// </summary>
		private static int TEXTURE_SIZE = 256;

		public static void InitYMap(ylands.gui.CGUIMap map) {
			m_GUIMap = map;
			TEXTURE_SIZE = 256;

			PrecomputeAlphaMap();
		}

		const int playerViewRadius = 75;
		/// <summary>
		/// 75 × 75 = 5625, compared against squared distances so no square root is needed.
		/// </summary>
		const int playerViewSqrRadius = playerViewRadius * playerViewRadius;

		/// <summary>
		/// Indexed by the absolute x and z voxel offsets from the player, each from 0 to 74.
		/// </summary>
		static byte[,] precomputedAlphaMap;

		static void PrecomputeAlphaMap() {
			// Fully visible up to half of the view radius, then a linear fall-off
			// towards the outer radius.
			precomputedAlphaMap = new byte[playerViewRadius, playerViewRadius];
			for (int x = 0; x < playerViewRadius; ++x) {
				for (int z = 0; z < playerViewRadius; ++z) {
					int sqrDist = x * x + z * z;
					// Outside of the view radius the alpha is zero.
					if (sqrDist < playerViewSqrRadius) {
						float dist = Mathf.Sqrt(sqrDist);
						float distFactor = dist / playerViewRadius;
						// Worked example: dist 30 gives factor 0.4, so alpha is 255. Dist 56.25
						// gives factor 0.75, so alpha is 1 - 0.5 = 0.5 and the byte is 128.
						float alphaFactor = distFactor < 0.5f ? 1f : 1f - ((distFactor - 0.5f) * 2f);
						// Adding 0.5 before the byte cast rounds to the nearest value instead of
						// truncating.
						precomputedAlphaMap[x, z] = (byte)(alphaFactor * 255f + 0.5f);
					} else {
						precomputedAlphaMap[x, z] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Every pixel starts fully transparent, so nothing shows until an alpha pass reveals it.
		/// </summary>
		public static Color32[] CreateEmptyTextureColors() {
			Color32[] colors = new Color32[TEXTURE_SIZE * TEXTURE_SIZE];
			for (int i = 0; i < TEXTURE_SIZE * TEXTURE_SIZE; ++i) {
				colors[i] = UnityEngine.Color.clear;
			}
			return colors;
		}

		/// <summary>
		/// Creates and stores an empty transparent block on first use, so callers always get an
		/// array to write into.
		/// </summary>
		private BlockData GetOrCreateBlockData(VectorI3 blockPosition) {
			VectorI3 texturePosition = m_GUIMap.GetPositionInTexture(blockPosition);
			VectorI2 key = new VectorI2(texturePosition.x, texturePosition.z);
			BlockData blockData = null;
			if (!m_mapBlockDatas.TryGetValue(key, out blockData)) {
				blockData = new BlockData();
				blockData.colors = CreateEmptyTextureColors();
				m_mapBlockDatas[key] = blockData;
			}
			return blockData;
		}

		public List<VectorI3> GetStoredBlockPositions() {
			// Maps each stored texture key back to a block position through the map panel, with
			// the key's y passed as z and height 0.
			return m_mapBlockDatas.Keys.Select(key => YCanvasGUI.MapPanel.GetBlockPosition(new VectorI3(key.x, 0, key.y))).ToList();
		}


		public Color32[] GetTextureColors(VectorI3 blockPosition) {
			VectorI3 texturePosition = m_GUIMap.GetPositionInTexture(blockPosition);
			BlockData blockData = null;
			VectorI2 key = new VectorI2(texturePosition.x, texturePosition.z);
			if (m_mapBlockDatas.TryGetValue(key, out blockData)) {
				return blockData.colors;
			}
			// Returns null, not an empty array, for a block with no stored data.
			return null;
		}

		public void UpdateMapColors(TerrainEngine.TerrainBlock playerBlock) {
			TerrainEngine.WorldEngine worldEngine = World.Engine;

			// The loops cover offsets -2 to +1, a 4 × 4 area not centred on the player; for block
			// x = 10 they visit x = 8, 9, 10 and 11.
			for (int x = playerBlock.Coordinates.x - 2; x < playerBlock.Coordinates.x + 2; ++x) {
				for (int z = playerBlock.Coordinates.z - 2; z < playerBlock.Coordinates.z + 2; ++z) {
					TerrainEngine.TerrainBlock block = worldEngine.GetBlockFromCoordinates(new VectorI3(x, playerBlock.Coordinates.y, z));
					if (block == null) {
						continue;
					}
					MapBlockData mapBlockData = block.Voxels.GetCustomData<MapBlockData>();
					if (mapBlockData == null) {
						continue;
					}

					BlockData textureBlockData = GetOrCreateBlockData(block.Coordinates);
					int textureBlockVersion;
					VectorI2 mapBlockKey = new VectorI2(x, z);
					// Skips terrain blocks whose copied version is already current, so unchanged
					// blocks cost no pixel copy.
					if (textureBlockData.mapBlockVersions.TryGetValue(mapBlockKey, out textureBlockVersion)
						&& textureBlockVersion >= mapBlockData.MapBlockVersion) {
						continue;
					}

					Color32[] mapBlockColors = mapBlockData.GetColors();
					Color32[] textureColors = textureBlockData.colors;

					int textureBlockX;
					int textureBlockZ;
					m_GUIMap.GetTextureBlockPosition(block.Coordinates, out textureBlockX, out textureBlockZ);

					// (128 (width) * 128 (height) is the map field size
					int textureBlockStart = textureBlockX * 128 + textureBlockZ * 128 * TEXTURE_SIZE;

					int colorIndex = textureBlockStart;
					int mapBlockIndex = 0;
					int blockSizeZ = mapBlockData.GetBlockVoxelSizeZ();
					int blockSizeX = mapBlockData.GetBlockVoxelSizeX();
					for (int localZ = 0; localZ < blockSizeZ; ++localZ) {
						for (int localX = 0; localX < blockSizeX; ++localX) {
							// only change RGB here to only change the color, not the opacity
							textureColors[colorIndex].r = mapBlockColors[mapBlockIndex].r;
							textureColors[colorIndex].g = mapBlockColors[mapBlockIndex].g;
							textureColors[colorIndex].b = mapBlockColors[mapBlockIndex].b;
							++colorIndex;
							++mapBlockIndex;
						}
						// After a 128-pixel row segment, adding TEXTURE_SIZE - 128 moves the index
						// to the same column on the next texture row.
						colorIndex += TEXTURE_SIZE - 128;
					}
					
					// Records the copied version and clears the block's dirty flag, so the next
					// call skips it until its version rises.
					textureBlockData.mapBlockVersions[mapBlockKey] = mapBlockData.MapBlockVersion;
					mapBlockData.MapDirty = false;
				}
			}
		}

		/// <summary>
		/// Works out the player's world voxel once, then reveals the player's block and up to eight
		/// neighbours, reaching diagonals through the left and right blocks. It returns the
		/// coordinates of every block it processed.
		/// </summary>
		public List<VectorI3> UpdateMapAlphas(TerrainEngine.TerrainBlock block, Player player) {
			List<VectorI3> dirtyBlocks = new List<VectorI3>();

			Vector3 playerPosition = player.Position;
			VectorI3 playerVoxel = block.GetWorldVoxel(block.GetVoxelFromWorldPosition(playerPosition));
			UpdateBlockAlphas(block, playerVoxel, dirtyBlocks);

			UpdateBlockAlphas(block.LeftBlock, playerVoxel, dirtyBlocks);
			UpdateBlockAlphas(block.RightBlock, playerVoxel, dirtyBlocks);
			UpdateBlockAlphas(block.ForwardBlock, playerVoxel, dirtyBlocks);
			UpdateBlockAlphas(block.BackwardBlock, playerVoxel, dirtyBlocks);
			if (block.LeftBlock != null) {
				UpdateBlockAlphas(block.LeftBlock.ForwardBlock, playerVoxel, dirtyBlocks);
				UpdateBlockAlphas(block.LeftBlock.BackwardBlock, playerVoxel, dirtyBlocks);
			}
			if (block.RightBlock != null) {
				UpdateBlockAlphas(block.RightBlock.ForwardBlock, playerVoxel, dirtyBlocks);
				UpdateBlockAlphas(block.RightBlock.BackwardBlock, playerVoxel, dirtyBlocks);
			}

			return dirtyBlocks;
		}

		/// <summary>
		/// Returns the squared 2D distance from a voxel to a block's rectangle, or 0 when inside.
		/// Each axis is clamped to the nearest edge; a point at x = 140 beside an x range of 0 to
		/// 128 gives 12² = 144.
		/// </summary>
		private int GetSqrDistance2DToBlock(int x, int z, TerrainEngine.TerrainBlock block) {
			int minX = block.GetWorldVoxelX(0);
			int maxX = block.GetWorldVoxelX(block.Voxels.VoxelCountX);
			int minZ = block.GetWorldVoxelZ(0);
			int maxZ = block.GetWorldVoxelZ(block.Voxels.VoxelCountX);

			if (x >= minX && x <= maxX && z >= minZ && z <= maxZ) {
				return 0;
			}

			int xNearestToBlock = x;
			int zNearestToBlock = z;
			if (minX > x) {
				xNearestToBlock = minX;
			} else if (maxX < x) {
				xNearestToBlock = maxX;
			}
			if (minZ > z) {
				zNearestToBlock = minZ;
			} else if (maxZ < z) {
				zNearestToBlock = maxZ;
			}

			int xDiff = xNearestToBlock - x;
			int zDiff = zNearestToBlock - z;
			return xDiff * xDiff + zDiff * zDiff;
		}

		private bool UpdateBlockAlphas(TerrainEngine.TerrainBlock block, VectorI3 playerWorldVoxel, List<VectorI3> dirtyBlocks) {
			if (block == null) {
				return false;
			}

			int sqrDist = GetSqrDistance2DToBlock(playerWorldVoxel.x, playerWorldVoxel.z, block);
			// Blocks whose nearest edge lies beyond the view radius cannot receive any alpha and
			// are skipped whole.
			if (sqrDist > playerViewSqrRadius) {
				return false;
			}

			MapBlockData mapBlockData = block.Voxels.GetCustomData<MapBlockData>();
			if (mapBlockData == null) {
				return false;
			}

			int textureBlockX;
			int textureBlockZ;
			m_GUIMap.GetTextureBlockPosition(block.Coordinates, out textureBlockX, out textureBlockZ);

			BlockData blockData = GetOrCreateBlockData(block.Coordinates);
			Color32[] textureColors = blockData.colors;

			// (128 (width) * 128 (height) is the map field size
			int textureBlockStart = textureBlockX * 128 + textureBlockZ * 128 * TEXTURE_SIZE; 

			int colorIndex = textureBlockStart;

			int blockVoxelX = block.GetWorldVoxelX(0);
			int blockVoxelZ = block.GetWorldVoxelZ(0);
			int blockSizeZ = mapBlockData.GetBlockVoxelSizeZ();
			int blockSizeX = mapBlockData.GetBlockVoxelSizeX();
			for (int zLocal = 0; zLocal < blockSizeZ; ++zLocal) {
				// Depends only on the row, so it is computed once per row; blockVoxelZ advances at
				// the end of each row.
				int deltaZ = blockVoxelZ - playerWorldVoxel.z;
				if (deltaZ < 0) {
					deltaZ = -deltaZ;
				}
				int voxelX = blockVoxelX;
				for (int xLocal = 0; xLocal < blockSizeX; ++xLocal) {
					int deltaX = voxelX - playerWorldVoxel.x;
					if (deltaX < 0) {
						deltaX = -deltaX;
					}
					// Voxels 75 or more away on either axis are left unchanged, which also keeps
					// the table index in range.
					if (deltaX < playerViewRadius && deltaZ < playerViewRadius) {
						byte alpha = precomputedAlphaMap[deltaX, deltaZ];
						// Alpha only ever rises, so areas revealed earlier stay visible when the
						// player walks away.
						if (alpha > textureColors[colorIndex].a) {
							textureColors[colorIndex].a = alpha;
						}
					}
					++colorIndex;

					++voxelX;
				}
				colorIndex += TEXTURE_SIZE - 128;
				++blockVoxelZ;
			}

			// Set even if no pixel changed, so a block inside the radius is always saved and
			// reported dirty.
			blockData.hasVisibleData = true;
			dirtyBlocks.Add(block.Coordinates);
			return true;
		}

		public override void SerializeToBinary(ylands.persistence.BinarySerializer s, ObjectWriteContext context) {
			// Writes the count of visible blocks first so the reader knows how many records
			// follow; hidden blocks are left out.
			int totalCount = m_mapBlockDatas.Count(pair => pair.Value.hasVisibleData);
			s.Write(totalCount);

			if (totalCount > 0) {
				foreach (var mapBlockData in m_mapBlockDatas) {
					if (!mapBlockData.Value.hasVisibleData) {
						continue;
					}

					s.Write(mapBlockData.Key.x);
					s.Write(mapBlockData.Key.y);

					Dictionary<VectorI2, int> mapBlockVersions = mapBlockData.Value.mapBlockVersions;
					s.Write(mapBlockVersions.Count);
					foreach (KeyValuePair<VectorI2, int> pair in mapBlockVersions) {
						s.Write(pair.Key);
						s.Write(pair.Value);
					}

					Color32[] colors = mapBlockData.Value.colors;

					// Four bytes per pixel in RGBA order; 256 × 256 × 4 = 262144 bytes per block.
					byte[] colorDataBuffer = new byte[TEXTURE_SIZE * TEXTURE_SIZE * 4];
					for (int i = 0; i < colors.Length; ++i) {
						int idx = i * 4;
						colorDataBuffer[idx] = colors[i].r;
						colorDataBuffer[idx + 1] = colors[i].g;
						colorDataBuffer[idx + 2] = colors[i].b;
						colorDataBuffer[idx + 3] = colors[i].a;
					}
					s.Write(new ArraySegment<byte>(colorDataBuffer));
				}
			}
		}

		public override void DeserializeFromBinary(ylands.persistence.BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion) {
			// Loading replaces all map data rather than merging with it.
			m_mapBlockDatas = new Dictionary<VectorI2, BlockData>();

			int totalCount = s.ReadInt();
			if (totalCount > 0) {
				// The buffer is 64 × 64 = 4096 bytes larger than one raw RGBA block.
				byte[] colorDataBuffer = new byte[TEXTURE_SIZE * TEXTURE_SIZE * 4 + 64 * 64];
				MemoryStream memoryStream = null;
				// Format 0 gets no stream, and its records are read only to advance the
				// deserializer; none are stored.
				if (selfFormatVersion > 0) {
					memoryStream = new MemoryStream(colorDataBuffer);
				}

				for (int i = 0; i < totalCount; ++i) {
					int textureBlockX = 0;
					int textureBlockY = 0;

					textureBlockX = s.ReadInt();
					// Format 0 has an extra int between the x and y keys, which is read and
					// discarded.
					if (selfFormatVersion == 0) {
						s.ReadInt();
					}
					textureBlockY = s.ReadInt();

					Dictionary<VectorI2, int> mapBlockVersions = new Dictionary<VectorI2, int>();
					// Version 4 and later store the per-terrain-block version table; earlier
					// formats have one int here, which is discarded.
					if (selfFormatVersion >= 4) {
						int count = s.ReadInt();
						for (int j = 0; j < count; ++j) {
							VectorI2 key = s.ReadVectorI2();
							int val = s.ReadInt();
							mapBlockVersions[key] = val;
						}
					} else {
						s.ReadInt();
					}

					int bmpDataSize = s.ReadByteArrayLength();
					s.ReadByteArrayData(bmpDataSize, colorDataBuffer, 0);
					if (selfFormatVersion > 0) {
						memoryStream.Position = 0;
						// Trimming the stream to this record's byte count keeps the bitmap decoder
						// from reading leftover bytes from a larger earlier record.
						memoryStream.SetLength(bmpDataSize);
						Color32[] colors = new Color32[TEXTURE_SIZE * TEXTURE_SIZE];
						if (selfFormatVersion == 1) { //MemoryBMP
							using (Bitmap bitmap = new Bitmap(memoryStream)) {
								int index = 0;
								for (int y = 0; y < TEXTURE_SIZE; ++y) {
									for (int x = 0; x < TEXTURE_SIZE; ++x) {
										// Bitmap rows are read bottom-up, so texture row 0 takes
										// bitmap row 255.
										System.Drawing.Color pixel = bitmap.GetPixel(x, TEXTURE_SIZE - y - 1);
										colors[index].r = pixel.R;
										colors[index].g = pixel.G;
										colors[index].b = pixel.B;
										colors[index].a = pixel.A;
										++index;
									}
								}
							}
						} else if (selfFormatVersion == 2) { // PNG
							// Version 2 records are consumed but not kept, so those blocks load as
							// missing.
							continue;
						} else {
							// Version 3 and later use raw RGBA; a record whose size does not match
							// 256 × 256 × 4 is dropped.
							if (TEXTURE_SIZE * TEXTURE_SIZE * 4 == bmpDataSize) {
								byte[] colors32 = colorDataBuffer;
								for (int i32 = 0, count = TEXTURE_SIZE * TEXTURE_SIZE; i32 < count; ++i32) {
									int val32 = i32 * 4;
									colors[i32].r = colors32[val32];
									colors[i32].g = colors32[val32 + 1];
									colors[i32].b = colors32[val32 + 2];
									colors[i32].a = colors32[val32 + 3];
								}
							} else {
								continue;
							}
						}

						// Loaded blocks are marked visible so they are written out again on the
						// next save.
						m_mapBlockDatas[new VectorI2(textureBlockX, textureBlockY)] = new BlockData(mapBlockVersions, colors) {
							hasVisibleData = true
						};
					}
				}
			}
		}

		public override void OnAttach(Entity parent, ref int propertyBufferOffset) {
			// This module reserves no entity properties.
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
		}

		/// <summary>
		/// Reads the legacy item data, then consumes format-13-and-later map records without
		/// keeping them, leaving the map empty.
		/// </summary>
		public static void DeserializeMapLegacy(Entity a, BinaryDeserializer bu, ObjectReadContext context) {
			Item.DeserializeItemLegacy(a, bu, context);

			if (context.FormatVersion >= 13) {
				YMap yMap = a.GetOrAddModule<YMap>();
				yMap.m_mapBlockDatas = new Dictionary<VectorI2, BlockData>();

				int totalMapBlocks = bu.ReadInt();
				for (int i = 0; i < totalMapBlocks; ++i) {
					bu.ReadVectorI3();
					bu.ReadInt();
					bu.ReadByteArray();
				}
			}
		}
	}
}
