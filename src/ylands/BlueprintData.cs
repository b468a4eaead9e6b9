/*
 * Captures a group of editor objects together with the terrain voxels around them, and turns them
 * into bytes and back. The list constructor takes the objects' base point from
 * Blueprint.CreateBlueprintBase and joins their visual bounds in world space. It samples each
 * voxel of those bounds, plus a two-voxel margin, into a 3D grid, and stores the serialized
 * objects as an undecoded byte array. Serialize and Deserialize must keep the same field order.
 * DeserializeObjectsIntoWorld decodes the object bytes separately, and the placement helpers
 * re-centre the stored bounds on a new position relative to the stored mean.
 */
using System;
using System.Collections.Generic;
using Base.Assets;
using TerrainEngine;
using UnityEngine;
using ylands.persistence;
using ylands.scripts;
using Object = UnityEngine.Object;

namespace ylands
{
	/// <summary>
	/// One sampled terrain cell, holding the float and byte that GetByteAndFloat returns for it.
	/// </summary>
	public struct VoxelData
	{
		public float volume;

		public byte type;

		public VoxelData(float volume, byte type)
		{
			this.volume = volume;
			this.type = type;
		}
	}

	/// <summary>
	/// Result of DeserializeObjectsIntoWorld; both lists start empty, so a read that fails part way
	/// returns only what was added before the failure.
	/// </summary>
	public class BlueprintObjectsData
	{
		public List<CopyPasteObject> CopyPasteObjects;

		public List<EnergyConnection> EnergyConnections;

		public BlueprintObjectsData()
		{
			CopyPasteObjects = new List<CopyPasteObject>();
			EnergyConnections = new List<EnergyConnection>();
		}
	}

	public partial class BlueprintData
	{
		private Vector3 m_OriginalMean;

		private Bounds m_OriginalBounds;

		/// <summary>
		/// Indexed [x, y, z] from the padded minimum voxel, so [0, 0, 0] lies two voxels below
		/// bounds.min on each axis.
		/// </summary>
		private VoxelData[,,] m_Terrain;

		private byte[] m_ObjectData;

		public VoxelData[,,] Terrain
		{
			get
			{
				return m_Terrain;
			}
		}

		/// <summary>
		/// Starts with a 0×0×0 grid rather than null, so Serialize on a fresh instance writes three
		/// zero sizes and no voxels; Deserialize starts from this and overwrites every field.
		/// </summary>
		public BlueprintData()
		{
			m_OriginalBounds = default(Bounds);
			m_Terrain = new VoxelData[0, 0, 0];
		}

		/// <summary>
		/// The list must hold at least one object, as the bounds start from objectList[0].
		/// </summary>
		public BlueprintData(List<IEditorObject> objectList)
		{
			List<CopyPasteObject> copyPasteObjects;
			List<EnergyConnection> energyConnections;
			m_OriginalMean = Blueprint.CreateBlueprintBase(objectList, out copyPasteObjects, out energyConnections);
			Bounds bounds = objectList[0].GetVisualbounds();
			bounds.center += objectList[0].EPosition;
			for (int i = 1; i < objectList.Count; i++)
			{
				Bounds visualbounds = objectList[i].GetVisualbounds();
				visualbounds.center += objectList[i].EPosition;
				bounds.Encapsulate(visualbounds);
			}
			m_OriginalBounds = bounds;
			// Every voxel is read through the block that contains bounds.min, with coordinates
			// counted from that block even where they reach past it.
			TerrainBlock blockFromWorldPosition = g.World.Engine.GetBlockFromWorldPosition(bounds.min);
			VectorI3 minVoxel = blockFromWorldPosition.GetVoxelFromWorldPosition(bounds.min);
			// Two voxels of margin on each side: min voxel (10, 5, 10) and max voxel (12, 6, 11)
			// become (8, 3, 8) and (14, 8, 13).
			minVoxel -= VectorI3.one * 2;
			VectorI3 maxVoxel = blockFromWorldPosition.GetVoxelFromWorldPosition(bounds.max);
			maxVoxel += VectorI3.one * 2;
			// Ends are inclusive, hence the +1: the example above gives a 7×6×6 grid.
			m_Terrain = new VoxelData[maxVoxel.x - minVoxel.x + 1, maxVoxel.y - minVoxel.y + 1, maxVoxel.z - minVoxel.z + 1];
			float volume = 0f;
			byte type = 0;
			for (int j = 0; j < m_Terrain.GetLength(0); j++)
			{
				for (int k = 0; k < m_Terrain.GetLength(1); k++)
				{
					for (int l = 0; l < m_Terrain.GetLength(2); l++)
					{
						blockFromWorldPosition.GetByteAndFloat(j + minVoxel.x, k + minVoxel.y, l + minVoxel.z, ref type, ref volume, false);
						m_Terrain[j, k, l] = new VoxelData(volume, type);
					}
				}
			}
			StoreObjectsData(copyPasteObjects, energyConnections);
		}

		/// <summary>
		/// The objects are kept in the clipboard's layout: object count, each object, energy connection count,
		/// each connection.
		/// </summary>
		private void StoreObjectsData(List<CopyPasteObject> copyPasteObjects, List<EnergyConnection> energyConnections)
		{
			var bs = new BinarySerializer();
			bs.Write(copyPasteObjects.Count);
			foreach (var copyPasteObject in copyPasteObjects)
			{
				copyPasteObject.Serialize(bs);
			}
			bs.Write(energyConnections.Count);
			foreach (var connection in energyConnections)
			{
				bs.Write(connection.entityId1);
				bs.Write(connection.portId1);
				bs.Write(connection.entityId2);
				bs.Write(connection.portId2);
			}
			m_ObjectData = bs.Bytes;
		}

		/// <summary>
		/// Reads the stored objects as new objects of the world, their ids changed through cloneScripts. An
		/// object that cannot be read ends the reading, as the position in the data is lost; what was read
		/// before it is returned and success is false.
		/// </summary>
		internal BlueprintObjectsData DeserializeObjectsIntoWorld(WorldData world, CloneScenarioScripts cloneScripts, out bool success)
		{
			var result = new BlueprintObjectsData();
			var bd = new BinaryDeserializer(m_ObjectData);
			success = true;
			try
			{
				int count = bd.ReadInt();
				for (int i = 0; i < count; i++)
				{
					// Read with scenario script version 9, as the clipboard is.
					result.CopyPasteObjects.Add(CopyPasteObject.Deserialize(bd, 9, world.CloneSubobjectsReadContext, cloneScripts));
				}
				int connections = bd.ReadInt();
				for (int i = 0; i < connections; i++)
				{
					result.EnergyConnections.Add(new EnergyConnection
					{
						entityId1 = new Yuid(bd.ReadUInt()),
						portId1 = bd.ReadByte(),
						entityId2 = new Yuid(bd.ReadUInt()),
						portId2 = bd.ReadByte(),
					});
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				success = false;
			}
			return result;
		}

		/// <summary>
		/// Layout: mean, bounds centre, bounds size, the three grid sizes, each voxel in x, y, z
		/// nesting order as type byte then volume float, then the object bytes; Deserialize reads
		/// exactly this order.
		/// </summary>
		internal void Serialize(BinarySerializer bs)
		{
			bs.Write(m_OriginalMean);
			bs.Write(m_OriginalBounds.center);
			bs.Write(m_OriginalBounds.size);
			bs.Write(m_Terrain.GetLength(0));
			bs.Write(m_Terrain.GetLength(1));
			bs.Write(m_Terrain.GetLength(2));
			for (int i = 0; i < m_Terrain.GetLength(0); i++)
			{
				for (int j = 0; j < m_Terrain.GetLength(1); j++)
				{
					for (int k = 0; k < m_Terrain.GetLength(2); k++)
					{
						bs.Write(m_Terrain[i, j, k].type);
						bs.Write(m_Terrain[i, j, k].volume);
					}
				}
			}
			bs.Write(m_ObjectData);
		}

		internal static BlueprintData Deserialize(BinaryDeserializer bd, int blueprintVersion)
		{
			BlueprintData blueprintData = new BlueprintData();
			blueprintData.m_OriginalMean = bd.ReadVector3();
			blueprintData.m_OriginalBounds = new Bounds(bd.ReadVector3(), bd.ReadVector3());
			int sizeX = bd.ReadInt();
			int sizeY = bd.ReadInt();
			int sizeZ = bd.ReadInt();
			if (sizeX < 0 || sizeY < 0 || sizeZ < 0)
			{
				throw new FormatException("Invalid blueprint terrain dimensions");
			}
			// Voxels are read before the grid is allocated, so its size follows the data actually present.
			long voxelCount = (long)sizeX * sizeY * sizeZ;
			List<VoxelData> voxels = new List<VoxelData>();
			// The count is a long so that a product such as 2000 × 2000 × 2000 = 8,000,000,000
			// does not wrap in int arithmetic.
			for (long n = 0; n < voxelCount; n++)
			{
				byte type = bd.ReadByte();
				float volume = bd.ReadFloat();
				voxels.Add(new VoxelData(volume, type));
			}
			blueprintData.m_Terrain = new VoxelData[sizeX, sizeY, sizeZ];
			int index = 0;
			for (int i = 0; i < sizeX; i++)
			{
				for (int j = 0; j < sizeY; j++)
				{
					for (int k = 0; k < sizeZ; k++)
					{
						blueprintData.m_Terrain[i, j, k] = voxels[index++];
					}
				}
			}
			blueprintData.m_ObjectData = bd.ReadByteArray();
			return blueprintData;
		}

		/// <summary>
		/// Moves the stored bounds so the stored mean lands on position, then subtracts the same
		/// two-voxel margin the constructor uses; a minimum voxel of (20, 4, 7) gives (18, 2, 5).
		/// </summary>
		public VectorI3 GetBoundsMinVoxel(TerrainInformation info, Vector3 position)
		{
			Bounds originalBounds = m_OriginalBounds;
			originalBounds.center = position + (m_OriginalBounds.center - m_OriginalMean);
			Debug.Log("BLOCK POS: " + info.GetBlockFromWorldPosition(originalBounds.min));
			return info.GetVoxelFromWorldPosition(originalBounds.min) - VectorI3.one * 2;
		}

	    public Bounds GetBounds(Vector3 position)
	    {
	        Bounds originalBounds = m_OriginalBounds;
	        originalBounds.center = position + (m_OriginalBounds.center - m_OriginalMean);
	        // Adds 2 × 2 × 0.75 = 3 to each axis of the size, widening every side by 1.5.
	        originalBounds.size += 2f * Vector3.one * 2f * 0.75f;
	        return originalBounds;
	    }

		/// <summary>
		/// Rounds each axis to a multiple of 0.75 and adds the mean's remainder modulo 0.75.
		/// Example: mean x 1.6 gives offset 0.1; position x 2.0 rounds 2.0 / 0.75 ≈ 2.67 up to 3,
		/// giving 2.25 + 0.1 = 2.35. A negative mean gives a negative remainder, since C# % keeps
		/// the dividend's sign.
		/// </summary>
		internal Vector3 ClampPositionToTerrainGrid(Vector3 position)
		{
			Vector3 gridOffset = new Vector3(m_OriginalMean.x % 0.75f, m_OriginalMean.y % 0.75f, m_OriginalMean.z % 0.75f);
			return new Vector3(Mathf.Round(position.x / 0.75f) * 0.75f + gridOffset.x, Mathf.Round(position.y / 0.75f) * 0.75f + gridOffset.y, Mathf.Round(position.z / 0.75f) * 0.75f + gridOffset.z);
		}
	}
}
