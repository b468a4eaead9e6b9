/*
 * Holds every cave shape of a yland, keyed by id, and a sparse map from block coordinates to the
 * CaveBlockData listing which shapes reach each chunk. AddShape gives a shape the next id,
 * prepares it, and registers it in every block its bounds cover; lookups then go through GetCaves
 * and GetCaveShape. ToBytes writes the block sizes, the id counter, all shapes and then all block
 * data. FromBytes reads them back in that order so that block data can resolve shape ids, and
 * noises are set up afterwards through InitNoises.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;
namespace ylands
{
	public sealed class CaveData
	{
		private Dictionary<uint, ICaveShape> _caveShapes;
		private Vector3 _chunkSizes;
		private Vector3 _blockSizes;
		private Dictionary<VectorI3, CaveBlockData> _blockData;

		// not serialized:
		private uint _nextShapeId;

		// pool allocations:
		private HashSet<VectorI3> _scratchPad;

		/// <summary>
		/// Leaves both size vectors at zero; FromBytes builds on this and then reads _blockSizes
		/// from the data.
		/// </summary>
		public CaveData()
		{
			_blockSizes = Vector3.zero;
			_chunkSizes = Vector3.zero;

			_blockData = new Dictionary<VectorI3, CaveBlockData>();
			_scratchPad = new HashSet<VectorI3>();
			_caveShapes = new Dictionary<uint, ICaveShape>();
			_nextShapeId = 1U;
		}

		public CaveData(YlandSettings settings)
		{
			_blockSizes = new Vector3(settings.BlockSizeX, settings.BlockSizeY, settings.BlockSizeZ);
			_chunkSizes = new Vector3(settings.ChunkSizeX, settings.ChunkSizeY, settings.ChunkSizeZ);

			_blockData = new Dictionary<VectorI3, CaveBlockData>();
			_scratchPad = new HashSet<VectorI3>();
			_caveShapes = new Dictionary<uint, ICaveShape>();
			_nextShapeId = 1U;
		}

		internal void AddShape(ICaveShape caveShape, YlandNoiseBuildContext noiseBuilder, uint caveId = 0U)
		{
			// Ids, helper variables and noises are set before the blocks test the shape, because
			// CaveBlockData.AddShape samples its distance field through CollidesWithChunk.
			caveShape.SetIds(_nextShapeId++, caveId);
			caveShape.InitHelperVariables();
			caveShape.InitNoises(noiseBuilder);
			// _scratchPad is reused across calls, so it must be cleared first, or blocks from the
			// previous shape would receive this one too.
			_scratchPad.Clear();
			caveShape.GetContainingBlocks(_blockSizes, _scratchPad);

			foreach (var block in _scratchPad)
			{
				CaveBlockData caveBlockData;
				if (!_blockData.TryGetValue(block, out caveBlockData))
				{
					caveBlockData = new CaveBlockData();
					_blockData[block] = caveBlockData;
				}
				_blockData[block].AddShape(caveShape, _chunkSizes, block);
			}

			_caveShapes[caveShape.ShapeId] = caveShape;
		}

		public ICaveShape GetCaveShape(uint shapeId)
		{
			// Uses the dictionary indexer, so an unknown id throws KeyNotFoundException rather
			// than returning null.
			return _caveShapes[shapeId];
		}

		/// <summary>
		/// A shared instance with no chunks, returned for unreached blocks so callers get
		/// AnyCavesInsideBlock false instead of null.
		/// </summary>
		private static readonly CaveBlockData EmptyData = new CaveBlockData();
		internal CaveBlockData GetCaves(VectorI3 blockCoordinates)
		{
			CaveBlockData blockData;
			if (!_blockData.TryGetValue(blockCoordinates, out blockData))
			{
				return EmptyData;
			}
			return blockData;
		}

		internal List<ICavePassage> GetCavePassages()
		{
			var res = new List<ICavePassage>();
			foreach (var caveShape in _caveShapes.Values)
			{
				if (caveShape is ICavePassage)
				{
					res.Add(caveShape as ICavePassage);
				}
			}
			return res;
		}

		internal List<CaveRoom> GetCaveRooms()
		{
			var res = new List<CaveRoom>();
			foreach (var caveShape in _caveShapes.Values)
			{
				if (caveShape is CaveRoom)
				{
					res.Add(caveShape as CaveRoom);
				}
			}
			return res;
		}

		//----------------------------------------------------------------------------------------------------
		// SERIALIZATION
		//----------------------------------------------------------------------------------------------------
		public byte[] ToBytes()
		{
			var bs = new BinarySerializer();
			// No _chunkSizes because it is defined by Settings.AxisChunkCount
			bs.Write(_blockSizes);

			// Storing the counter lets AddShape continue the same id sequence after FromBytes.
			bs.Write(_nextShapeId);
			bs.Write(_caveShapes.Count);
			foreach (var cs in _caveShapes.Values)
			{
				CaveShape.Serialize(bs, cs);
			}

			bs.Write(_blockData.Count);
			foreach (var bd in _blockData)
			{
				bs.Write(bd.Key);
				bd.Value.Serialize(bs);
			}

			return bs.Bytes;
		}

		public static CaveData FromBytes(byte[] data, int ylandSettingsVersion)
		{
			var caveData = new CaveData();
			var bd = new BinaryDeserializer(data, 0);
			caveData._blockSizes = bd.ReadVector3();

			caveData._nextShapeId = bd.ReadUInt();
			int count = bd.ReadInt();
			for (int i = 0; i < count; i++)
			{
				// Shapes are read before any block, so CaveBlockData.Deserialize can find them by
				// id.
				ICaveShape cs = CaveShape.Deserialize(bd, ylandSettingsVersion);
				caveData._caveShapes[cs.ShapeId] = cs;
			}

			count = bd.ReadInt();
			for (int i = 0; i < count; i++)
			{
				VectorI3 blockId = bd.ReadVectorI3();
				CaveBlockData caveBlockData = CaveBlockData.Deserialize(bd, ylandSettingsVersion, caveData);
				caveData._blockData[blockId] = caveBlockData;
			}

			return caveData;
		}

		/// <summary>
		/// FromBytes does not touch shape noises; this builds one YlandNoiseBuildContext from the
		/// settings and passes it to every stored shape.
		/// </summary>
		internal void InitNoises(YlandSettings settings)
		{
			var noiseBuilder = new YlandNoiseBuildContext(settings);
			foreach (var caveShape in _caveShapes.Values)
			{
				caveShape.InitNoises(noiseBuilder);
			}
		}
		//----------------------------------------------------------------------------------------------------
		// ~SERIALIZATION
		//----------------------------------------------------------------------------------------------------
	}
}
