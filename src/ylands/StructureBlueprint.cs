/*
 * Holds a structure blueprint as a named list of grid pieces plus energy connections between them.
 * The blueprint can be attached to and detached from a WorldData, and stored in two forms: a
 * binary record for world saves and a line-based text file. The write order in SerializeToBinary
 * and the read order in Deserialize must stay identical, because neither stores field names.
 * FromYaml reads lines at fixed offsets, using the label prefixes and five-lines-per-piece layout
 * that ToYaml produces.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ylands
{
	public class StructureBlueprint
	{
		private const int BlueprintVersion = 1;
		private List<StructurePiece> m_StructurePieces;
		private List<BlueprintEnergyConnection> m_energyConnections;
		private string m_Name = "Blue";
		/// <summary>
		/// Stays empty until AddToWorld allocates a value from the world, unless one was read or
		/// assigned earlier.
		/// </summary>
		public Yuid Uid;

		/// <summary>
		/// Non-null only while the blueprint is registered with a world; AddToWorld uses it to
		/// reject a second registration.
		/// </summary>
		public WorldData m_World;

		public StructureBlueprint()
		{
			m_StructurePieces = new List<StructurePiece>();
			m_energyConnections = new List<BlueprintEnergyConnection>();
		}

		public string Name 
		{
			get{ return m_Name; }
			set{ m_Name = value; }
		}

		public List<BlueprintEnergyConnection> EnergyConnections {
			get{ return this.m_energyConnections; }
		}

		public List<StructurePiece> StructurePieces 
		{
			get{ return m_StructurePieces; }
		}

		public bool AddToWorld(WorldData world)
		{
			if(m_World != null)
			{
				UnityEngine.Debug.LogError("re-adding StructureBlueprint to world state: " + this);
				return false;
			}
	
			if(Uid.IsEmpty)
			{
				// A uid is allocated only when none exists, so a deserialized blueprint keeps its
				// stored uid.
				Uid = world._AllocateYuid();
			}
			
			// m_World is set before registering and reset if the world refuses, so a failed
			// AddToWorld leaves the blueprint detached.
			m_World = world;
			if(!world._registerRuntimeBlueprint(this))
			{
				m_World = null;
				return false;
			}
			return true;
		}

		public bool RemoveFromWorld()
		{
			// When the world refuses to unregister, m_World is kept and the blueprint still counts
			// as attached.
			if(!m_World._unregisterRuntimeBlueprint(this))
			{
				return false;
			}
				
			m_World = null;
			
			return true;
		}

		/// <summary>
		/// Binary record of a blueprint kept in a world save: format version, uid, name, the
		/// pieces and the energy connections between them.
		/// </summary>
		public void SerializeToBinary(ylands.persistence.BinarySerializer bu, ObjectWriteContext context)
		{
			bu.Write(BlueprintVersion);
			bu.Write(Uid);
			bu.Write(m_Name);
			// Each count is written before its entries so that Deserialize knows how many
			// fixed-size records follow.
			bu.Write(m_StructurePieces.Count);
			foreach (var piece in m_StructurePieces)
			{
				bu.Write(piece.ItemID);
				bu.Write(piece.PosX);
				bu.Write(piece.PosY);
				bu.Write(piece.PosZ);
				bu.Write(piece.RotID);
			}
			bu.Write(m_energyConnections.Count);
			foreach (var connection in m_energyConnections)
			{
				bu.Write(connection.structurePiece1Id);
				bu.Write(connection.portId1);
				bu.Write(connection.structurePiece2Id);
				bu.Write(connection.portId2);
			}
		}

		public static StructureBlueprint Deserialize(ylands.persistence.BinaryDeserializer bu, ObjectReadContext context)
		{
			var blueprint = new StructureBlueprint();
			bu.ReadInt(); // BlueprintVersion; only version 1 exists
			blueprint.Uid = new Yuid(bu.ReadUInt());
			blueprint.m_Name = bu.ReadString();
			int pieceCount = bu.ReadInt();
			for (int i = 0; i < pieceCount; i++)
			{
				// The piece fields are read back with the same types and order they were written:
				// an int asset id, four bytes for the position and rotation, and for connections a
				// short id and a byte port for each end.
				var id = new AssetID(bu.ReadInt());
				byte x = bu.ReadByte();
				byte y = bu.ReadByte();
				byte z = bu.ReadByte();
				byte rot = bu.ReadByte();
				blueprint.m_StructurePieces.Add(new StructurePiece(id, x, y, z, rot));
			}
			int connectionCount = bu.ReadInt();
			for (int i = 0; i < connectionCount; i++)
			{
				var connection = new BlueprintEnergyConnection();
				connection.structurePiece1Id = bu.ReadShort();
				connection.portId1 = bu.ReadByte();
				connection.structurePiece2Id = bu.ReadShort();
				connection.portId2 = bu.ReadByte();
				blueprint.m_energyConnections.Add(connection);
			}
			return blueprint;
		}

		public void FromYaml(string name)
		{
			string[] lines = System.IO.File.ReadAllLines( g.Constant.PlayerFolderPath + Path.DirectorySeparatorChar + "Yprints" + Path.DirectorySeparatorChar + name + ".yprint");
			int digit = 0;

			// Files that carry an EntityVersion line have every later line shifted down by one;
			// digit applies that shift.
			if (lines[1].Contains ("EntityVersion"))
				digit = 1;
		
			// Each Substring start skips the fixed label prefix that ToYaml writes, such as "-
			// Name: " and "- Count: ".
			this.m_Name = lines [1 + digit].Substring (8);

			int itemCount = System.Int32.Parse (lines [2 + digit].Substring (9));

			this.m_StructurePieces = new List<StructurePiece> (itemCount);
			this.m_energyConnections.Clear ();
			for (int i = 0; i < itemCount; i++) {
				AssetID id = new AssetID (System.Int32.Parse (lines [i * 5 + 4 + digit].Substring (11)));
				byte posX = System.Byte.Parse (lines [i * 5 + 5 + digit].Substring (14));
				byte posY = System.Byte.Parse (lines [i * 5 + 6 + digit].Substring (14));
				byte posZ = System.Byte.Parse (lines [i * 5 + 7 + digit].Substring (14));
				byte res = System.Byte.Parse (lines [i * 5 + 8 + digit].Substring (11));
				this.m_StructurePieces.Add (new StructurePiece (id, posX, posY, posZ, res));
			}

			int index = itemCount * 5 + 4 + digit;
			int connectionCount = System.Int32.Parse (lines [index].Substring (19));

			for (int i = 0; i < connectionCount; i++) {
					// Connections replace any earlier ones, since they refer to the loaded pieces.
					this.m_energyConnections.Add (new BlueprintEnergyConnection{ 
					structurePiece1Id=System.Int16.Parse(lines[index+i*4+1].Substring(21)),  
					structurePiece2Id=System.Int16.Parse (lines [index + i * 4 + 2].Substring (21)),  
					portId1=System.Byte.Parse (lines [index + i * 4 + 3].Substring (18)),  
					portId2=System.Byte.Parse (lines [index + i * 4 + 4].Substring (18))
				});
			}
		}

		public void ToYaml()
		{
			List<string> lines = new List<string>();

			lines.Add ("- Version: " + BlueprintVersion);
			lines.Add ("- EntityVersion: " + 45);
			lines.Add ("- Name: " + this.m_Name);
			lines.Add ("- Count: " + this.m_StructurePieces.Count);
			lines.Add ("- Structure: ");

			foreach (StructurePiece item in m_StructurePieces) {
				lines.Add ("  -  - ID: " + item.ItemID);
				lines.Add ("     - POS: - " + item.PosX);
				lines.Add ("            - " + item.PosY);
				lines.Add ("            - " + item.PosZ);
				lines.Add ("     - ROT: " + item.RotID);
			}

			lines.Add ("  -  - Conn Count: " + m_energyConnections.Count);
			foreach (BlueprintEnergyConnection conn in this.m_energyConnections) {
				lines.Add ("    -  - Entities: - " + conn.structurePiece1Id);
				lines.Add ("                   - " + conn.structurePiece2Id);
				lines.Add ("    -  - Ports: - " + conn.portId1);
				lines.Add ("                - " + conn.portId2);
			}
		}

		internal void Clear()
		{
			m_StructurePieces.Clear ();
			m_energyConnections.Clear ();
		}

		internal void Refresh ()
		{
			WuBlueprintRefresh.Fire(this);
		}

		/// <summary>
		/// Entries are appended as fresh copies to the lists this blueprint already holds. Without
		/// a Clear first, the result contains both sets, and the Uid and world link are never
		/// copied.
		/// </summary>
		internal void CopyFrom (StructureBlueprint Blueprint)
		{
			m_Name = Blueprint.m_Name;
			foreach (StructurePiece p in Blueprint.m_StructurePieces)
			{
				m_StructurePieces.Add(new StructurePiece(p.ItemID, p.PosX, p.PosY, p.PosZ, p.RotID));
			}

			foreach (BlueprintEnergyConnection c in Blueprint.m_energyConnections)
			{
				m_energyConnections.Add(new BlueprintEnergyConnection{ 
					structurePiece1Id=c.structurePiece1Id,  
					structurePiece2Id=c.structurePiece2Id,  
					portId1=c.portId1,  
					portId2=c.portId2
				});
			}
		}
	}
}
