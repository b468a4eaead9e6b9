/*
 * Describes a generated world and turns it to and from a versioned binary layout. It covers island
 * centers, terrain noise paths, seed, chunk and block geometry, spawn data and multiplayer
 * options. ToBytes writes a settings version and a generator version, then every field in a fixed
 * order, and FromBytes reads them back in that order. On an unknown version or a read failure
 * FromBytes marks the settings invalid instead of throwing. The integer seed is derived from the
 * string seed on demand and cached until the seed changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;


namespace ylands
{
	public class YlandCenter
	{
		/// <summary>
		/// A new center has no biome or theme, empty noise paths and a height multiplier of 1.
		/// </summary>
		public YlandCenter(Vector2 position)
		{
			this.Position = position;
			this.Biome = AssetID.INVALID;
			this.Theme = AssetID.INVALID;
			this.LandHeightMapPrefabPath = string.Empty;
			this.SeaHeightMapPrefabPath = string.Empty;

			this.IslandiseHeightMultiplier = 1;
		}

		/// <summary>
		/// Write-only: copies the land and sea paths from the definition and keeps nothing else of
		/// it.
		/// </summary>
		public LandscapeDefinition Landscape
		{
			set
			{
				this.LandHeightMapPrefabPath = value.Land;
				this.SeaHeightMapPrefabPath = value.Sea;
			}
		}

		public Vector2 Position;
		public AssetID Biome;
		public AssetID Theme;

		public float IslandiseHeightMultiplier;

		public string LandHeightMapPrefabPath;
		public string SeaHeightMapPrefabPath;

		/// <summary>
		/// Equality uses position, biome and theme only, ignoring the noise paths and the height
		/// multiplier. GetHashCode combines the same three fields, so equal centers hash equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is YlandCenter == false)
				return false;

			var other = (YlandCenter)obj;
			return (this.Position == other.Position && this.Biome == other.Biome && this.Theme == other.Theme);
		}

		public override int GetHashCode()
		{
			return Biome.GetHashCode() ^ Theme.GetHashCode() ^ Position.GetHashCode();
		}
	}
	
	public partial class YlandSettings
	{
		/// <summary>
		/// Written first by ToBytes; FromBytes treats anything above it as unreadable.
		/// </summary>
		private const int CURRENT_SETTINGS_VERSION = 26;
		/// <summary>
		/// Generator versions 2 and above lift the peak and depth limits in
		/// YlandHeightMapGenerator.
		/// </summary>
		public const int CURRENT_GENERATOR_VERSION = 3;

		public bool mSaveInvalid { get; set; }
		public int mGeneratorVersion { get; set; }
		public int mSettingsVersion { get; set; }
		public bool mCreativeMode { get; set; }
		public bool mDebugSession { get; set; }
		public Texture2D mTexture2D { get; set; }
		public Texture2D mScreenshot { get; set; }
		public string mName { get; set; }
		public int mHeightmapRangeBias { get; set; } = 0;



		public string mSeed
		{
			get { return _mSeed; }
			// Null becomes empty, and the cached integer seed is cleared so GetIntSeed recomputes
			// it.
			set
			{
				_mSeed = value ?? string.Empty;
				_intSeed = null;
			}
		}

		public float mFractality { get; set; }
		public double mPuckerScale { get; set; }

		public string mShapeMapResourcePath { get; set; }
		public string mLandHeightMapResourcePath { get; set; }
		public string mSeaHeightMapResourcePath { get; set; }

		public int mLandscapeDefinition { get; set; }

		public YlandSettings()
		{
			mSeed = string.Empty;
		}

		public int mYlandCount { get; set; }

		/// <summary>
		/// Fixed values: no world offset, ground at y 0 and a height-map height of 0.
		/// </summary>
		public Vector3 mWorldOffset { get { return Vector3.zero; } }
		public int Ground0Y { get { return 0; } }
		public int HeightMapHeight { get { return 0; } }
		public float mHeight { get; set; }
		public float mSize { get; set; }
		public int mSeaWaterLevel { get; set; }
		public VectorI3 mChunksInBlock { get; set; }
		public VectorI3 mVoxelsInChunk { get; set; }
		public double mLatitude { get; set; }
		public double mLongitude { get; set; }
		public int mTimeZoneAdjustment { get; set; }

		private System.Nullable<int> _intSeed;

		private string _mSeed = string.Empty;
		public string mMpPassword = string.Empty;

		public AssetID mBiomeAreaID { get; set; }
		public bool mMultipleBiomes { get; set; }
		public AssetID mGlobalAIDefinitionID { get; set; }
		public DateTime mModifiedDateTime { get; set; }
		public List<BiomePieceData> mBiotopePiecesLand { get; set; }
		public List<BiomePieceData> mBiotopePiecesSea { get; set; }

		public int mRandomEncounterDensity { get; set; }
		public List<RandomEncounterOccurance> mRandomEncounters { get; set; }
		public Dictionary<VectorI3, List<AnimalBlockData>> mAnimalOccurences { get; set; }
		public CaveData mCaves { get; set; }
		public CaveData mVeins { get; set; }

		public string mVeinOldProcessorResourcePath { get; set; }
		public string mEntityProcessorResourcePath { get; set; }
		public string mActorName { get; set; }

		public float mTimePlayed { get; set; }
		private float _time;
		public float mInitialGameTimeScale { get { return _time;} set { _time = value; } }
		public bool mIsFavorite { get; set; }
		public VectorI4 mSeaBlockBounds { get; set; }
		public DateTime mYlandDateTime { get; set; }

		public NetworkGameVisibility mNetworkVisibility;
		public YlandCenter[] mYlandCenters;
		public int mMaxConcurrentPlayers;
		public Guid mGuid;
		public Guid mScenarioGuid;
		public string mAuthorSelrovelId;

		public struct MpArea
		{
			public VectorI3 Center;
			public int GridHalf;
		}

		public MpArea? MpAreaOverride;

		/// <summary>
		/// A negative mHeight marks a world with no generated terrain; an mHeight of exactly 1
		/// instead gives flat land in the height generator.
		/// </summary>
		public bool NoGeneratedTerrain { get { return mHeight < 0; } }

		public bool IsGenerated { get { return !NoGeneratedTerrain; } }

		public int GetIntSeed()
		{
			if (!_intSeed.HasValue)
			{
				// Takes the absolute value of the string hash and adds 1, so a hash of 0 gives
				// seed 1. The result stays cached until mSeed is set.
				_intSeed = Math.Abs(mSeed.GetHashCode()) + 1;

			}
			return _intSeed.Value;
		}

		public bool IsMpPasswordProtected()
		{
			return !string.IsNullOrEmpty(mMpPassword);
		}

		public float ChunkSizeX
		{
			get
			{
				// A chunk spans 0.75 units per voxel, so 16 voxels give 12 units.
				return mVoxelsInChunk.x * 0.75f;
			}
		}
		public float ChunkSizeY
		{
			get
			{
				return mVoxelsInChunk.y * 0.75f;
			}
		}
		public float ChunkSizeZ
		{
			get
			{
				return mVoxelsInChunk.z * 0.75f;
			}
		}

		public float BlockSizeX
		{
			get
			{
				// Block size is chunk size times chunks per block: 16 voxels and 4 chunks give 48
				// units.
				return ChunkSizeX * mChunksInBlock.x;
			}
		}
		public float BlockSizeY
		{
			get
			{
				return ChunkSizeY * mChunksInBlock.y;
			}
		}
		public float BlockSizeZ
		{
			get
			{
				return ChunkSizeZ * mChunksInBlock.z;
			}
		}

		public VectorI3 GetBlockFromWorldPosition(Vector3 WorldPosition)
		{
			// Maps a world position to block coordinates using the block size on each axis.
			return TerrainUtil.GetBlockFromWorldPosition(WorldPosition, new Vector3(BlockSizeX, BlockSizeY, BlockSizeZ));
		}

		/// <summary>
		/// The field order here is the file format: FromBytesV0 must read the same fields in the
		/// same order, so any added field belongs in both places.
		/// </summary>
		public byte[] ToBytes()
		{
			var serializer = new BinarySerializer();
			serializer.Write(CURRENT_SETTINGS_VERSION);
			serializer.Write(mGeneratorVersion);
			serializer.Write(mCreativeMode);
			serializer.Write(mDebugSession);
			// Two empty strings keep their slots in the layout; FromBytesV0 reads and discards
			// them.
			serializer.Write(string.Empty);
			serializer.Write(string.Empty);
			serializer.Write(mName);
			serializer.Write(mSeed);
			serializer.Write(mSize);
			serializer.Write(mFractality);
			serializer.Write(mYlandCount);
			// Doubles are stored as their 64-bit patterns and restored bit for bit.
			serializer.Write(BitConverter.DoubleToInt64Bits(mLatitude));
			serializer.Write(BitConverter.DoubleToInt64Bits(mLongitude));
			serializer.Write(mTimeZoneAdjustment);
			serializer.Write(mLandscapeDefinition);
			serializer.Write(mShapeMapResourcePath);
			serializer.Write(mLandHeightMapResourcePath);
			serializer.Write(mSeaHeightMapResourcePath);
			serializer.Write(mVeinOldProcessorResourcePath);
			serializer.Write(mEntityProcessorResourcePath);
			serializer.Write(BitConverter.DoubleToInt64Bits(mPuckerScale));
			serializer.Write((int)mBiomeAreaID);
			serializer.Write(mMultipleBiomes);
			serializer.Write((int)mGlobalAIDefinitionID);
			serializer.Write(mModifiedDateTime);
			// A null list is written as a count of 0 and reads back as an empty list, not null.
			if (mBiotopePiecesLand != null)
			{
				serializer.Write(mBiotopePiecesLand.Count);
				foreach (BiomePieceData piece in mBiotopePiecesLand)
				{
					serializer.Write(piece.center);
					serializer.Write((int)piece.biotopeID);
				}
			}
			else
			{
				serializer.Write(0);
			}
			if (mBiotopePiecesSea != null)
			{
				serializer.Write(mBiotopePiecesSea.Count);
				foreach (BiomePieceData piece in mBiotopePiecesSea)
				{
					serializer.Write(piece.center);
					serializer.Write((int)piece.biotopeID);
				}
			}
			else
			{
				serializer.Write(0);
			}

			if (mAnimalOccurences != null)
			{
				serializer.Write(mAnimalOccurences.Count);
				foreach (KeyValuePair<VectorI3, List<AnimalBlockData>> blockAnimals in mAnimalOccurences)
				{
					serializer.Write(blockAnimals.Key);
					serializer.Write(blockAnimals.Value.Count);
					foreach (AnimalBlockData animal in blockAnimals.Value)
					{
						serializer.Write((int)animal.id);
						serializer.Write(animal.position);
						serializer.Write(animal.eulerRotation);
					}
				}
			}
			else
			{
				serializer.Write(0);
			}
			if (mRandomEncounters != null)
			{
				serializer.Write(mRandomEncounters.Count);
				foreach (RandomEncounterOccurance encounter in mRandomEncounters)
				{
					serializer.Write((int)encounter.EncounterID);
					serializer.Write(encounter.BlueprintID);
					serializer.Write(encounter.Position);
				}
			}
			else
			{
				serializer.Write(0);
			}
			serializer.Write(mRandomEncounterDensity);
			serializer.Write(mActorName);
			serializer.Write(mHeight);
			serializer.Write(mSeaWaterLevel);
			serializer.Write(mChunksInBlock);
			serializer.Write(mVoxelsInChunk);
			serializer.Write(mTimePlayed);
			serializer.Write(mIsFavorite);
			serializer.Write(mSeaBlockBounds);
			serializer.Write(mYlandDateTime);
			serializer.Write(mInitialGameTimeScale);
			serializer.Write((int) mNetworkVisibility);
			// A null center array is written as 0, and a count of 0 reads back as null, so an
			// empty array also comes back null.
			if (mYlandCenters != null)
			{
				serializer.Write(mYlandCenters.Length);
				foreach (var center in mYlandCenters)
				{
					serializer.Write(center.Position.x);
					serializer.Write(center.Position.y);
					serializer.Write(center.IslandiseHeightMultiplier);
					serializer.Write((int) center.Biome);
					serializer.Write((int) center.Theme);
					serializer.Write(center.LandHeightMapPrefabPath);
					serializer.Write(center.SeaHeightMapPrefabPath);
				}
			}
			else
			{
				serializer.Write(0);
			}
			serializer.Write(mMaxConcurrentPlayers);
			serializer.Write(mMpPassword);
			serializer.Write(mGuid);
			serializer.Write(mScenarioGuid);
			serializer.Write(mAuthorSelrovelId);
			// A flag precedes the optional area so the reader knows whether its two fields follow.
			serializer.Write(MpAreaOverride != null);
			if (MpAreaOverride != null)
			{
				serializer.Write(MpAreaOverride.Value.Center);
				serializer.Write(MpAreaOverride.Value.GridHalf);
			}

			serializer.Write(mHeightmapRangeBias);

			// Missing cave or vein data is replaced on this instance with a new CaveData before
			// writing, so ToBytes changes these two fields.
			if (mCaves == null)
				mCaves = new CaveData();
			serializer.Write(mCaves.ToBytes());

			if (mVeins == null)
				mVeins = new CaveData();
			serializer.Write(mVeins.ToBytes());

			return serializer.Bytes;
		}

		public void FromBytes(ArraySegment<byte> settingsBytes, int entityBinaryFormatVersion)
		{
			// Only the array and offset are passed on; the segment's Count does not bound the
			// read.
			FromBytes(settingsBytes.Array, settingsBytes.Offset, entityBinaryFormatVersion);
		}

		public void FromBytes(byte[] settingsBytes, int offset, int entityBinaryFormatVersion)
		{
			var deserializer = new BinaryDeserializer(settingsBytes, offset);
			mSettingsVersion = deserializer.ReadInt();
			// Settings before version 22 carry no generator version and get 0.
			mGeneratorVersion = mSettingsVersion < 22 ? 0 : deserializer.ReadInt();
			mSaveInvalid = false;
			try
			{
				// Every version up to CURRENT_SETTINGS_VERSION uses the same reader; newer ones
				// are logged and marked invalid without reading further.
				if (mSettingsVersion <= CURRENT_SETTINGS_VERSION)
				{
					FromBytesV0(this, deserializer, mSettingsVersion, entityBinaryFormatVersion);
				}
				else
				{
					Debug.LogErrorFormat("Missing loader for yland settings data in version {0}", mSettingsVersion);
					mSaveInvalid = true;
				}
			}
			catch (Exception exception)
			{
				// A read failure is logged and marks the settings invalid, while fields read
				// before the failure keep their new values.
				Debug.LogException(exception);
				mSaveInvalid = true;
			}
		}

		/// <summary>
		/// Reads the fields in the order ToBytes writes them (after the two version ints, which
		/// FromBytes has read already).
		/// </summary>
		private static void FromBytesV0(YlandSettings s, BinaryDeserializer d, int settingsVersion, int entityBinaryFormatVersion)
		{
			s.mCreativeMode = d.ReadBool();
			s.mDebugSession = d.ReadBool();
			// These are the placeholder strings written empty by ToBytes.
			d.ReadString();
			d.ReadString();
			s.mName = d.ReadString();
			s.mSeed = d.ReadString();
			s.mSize = d.ReadFloat();
			s.mFractality = d.ReadFloat();
			s.mYlandCount = d.ReadInt();
			s.mLatitude = BitConverter.Int64BitsToDouble(d.ReadLong());
			s.mLongitude = BitConverter.Int64BitsToDouble(d.ReadLong());
			s.mTimeZoneAdjustment = d.ReadInt();
			s.mLandscapeDefinition = d.ReadInt();
			s.mShapeMapResourcePath = d.ReadString();
			s.mLandHeightMapResourcePath = d.ReadString();
			s.mSeaHeightMapResourcePath = d.ReadString();
			s.mVeinOldProcessorResourcePath = d.ReadString();
			s.mEntityProcessorResourcePath = d.ReadString();
			s.mPuckerScale = BitConverter.Int64BitsToDouble(d.ReadLong());
			s.mBiomeAreaID = new AssetID(d.ReadInt());
			s.mMultipleBiomes = d.ReadBool();
			s.mGlobalAIDefinitionID = new AssetID(d.ReadInt());
			s.mModifiedDateTime = d.ReadDateTime();

			s.mBiotopePiecesLand = ReadBiomePieces(d);
			s.mBiotopePiecesSea = ReadBiomePieces(d);

			// Each block key is followed by its animal count and the animals; a repeated key
			// overwrites the earlier list instead of throwing.
			int blockCount = d.ReadInt();
			s.mAnimalOccurences = new Dictionary<VectorI3, List<AnimalBlockData>>(blockCount);
			for (int i = 0; i < blockCount; i++)
			{
				VectorI3 key = d.ReadVectorI3();
				int count = d.ReadInt();
				var animals = new List<AnimalBlockData>(count);
				for (int j = 0; j < count; j++)
				{
					var animal = new AnimalBlockData();
					animal.id = new AssetID(d.ReadInt());
					animal.position = d.ReadVector3();
					animal.eulerRotation = d.ReadVector3();
					animals.Add(animal);
				}
				s.mAnimalOccurences[key] = animals;
			}

			int encounterCount = d.ReadInt();
			s.mRandomEncounters = new List<RandomEncounterOccurance>(encounterCount);
			for (int i = 0; i < encounterCount; i++)
			{
				var encounter = new RandomEncounterOccurance();
				encounter.EncounterID = new AssetID(d.ReadInt());
				encounter.BlueprintID = d.ReadInt();
				encounter.Position = d.ReadVector3();
				s.mRandomEncounters.Add(encounter);
			}

			s.mRandomEncounterDensity = d.ReadInt();
			s.mActorName = d.ReadString();
			s.mHeight = d.ReadFloat();
			s.mSeaWaterLevel = d.ReadInt();
			s.mChunksInBlock = d.ReadVectorI3();
			s.mVoxelsInChunk = d.ReadVectorI3();
			s.mTimePlayed = d.ReadFloat();
			s.mIsFavorite = d.ReadBool();
			// The four bounds components are read as separate ints in x, y, z, w order.
			var bounds = new VectorI4();
			bounds.x = d.ReadInt();
			bounds.y = d.ReadInt();
			bounds.z = d.ReadInt();
			bounds.w = d.ReadInt();
			s.mSeaBlockBounds = bounds;
			s.mYlandDateTime = d.ReadDateTime();
			s.mInitialGameTimeScale = d.ReadFloat();
			s.mNetworkVisibility = (NetworkGameVisibility)d.ReadInt();

			int centerCount = d.ReadInt();
			// A count of zero leaves mYlandCenters null rather than empty.
			s.mYlandCenters = centerCount > 0 ? new YlandCenter[centerCount] : null;
			for (int i = 0; i < centerCount; i++)
			{
				float x = d.ReadFloat();
				float y = d.ReadFloat();
				var center = new YlandCenter(new Vector2(x, y));
				center.IslandiseHeightMultiplier = d.ReadFloat();
				center.Biome = new AssetID(d.ReadInt());
				center.Theme = new AssetID(d.ReadInt());
				center.LandHeightMapPrefabPath = d.ReadString();
				center.SeaHeightMapPrefabPath = d.ReadString();
				s.mYlandCenters[i] = center;
			}

			s.mMaxConcurrentPlayers = d.ReadInt();
			s.mMpPassword = d.ReadString();
			s.mGuid = d.ReadGuid();
			s.mScenarioGuid = d.ReadGuid();
			s.mAuthorSelrovelId = d.ReadString();
			// The flag decides whether an area follows; false clears any override already set.
			if (d.ReadBool())
			{
				var area = new MpArea();
				area.Center = d.ReadVectorI3();
				area.GridHalf = d.ReadInt();
				s.MpAreaOverride = area;
			}
			else
			{
				s.MpAreaOverride = null;
			}

			s.mHeightmapRangeBias = d.ReadInt();
			// Cave and vein data each receive the settings version along with their bytes.
			s.mCaves = CaveData.FromBytes(d.ReadByteArray(), settingsVersion);
			s.mVeins = CaveData.FromBytes(d.ReadByteArray(), settingsVersion);
		}

		/// <summary>
		/// Reads a count followed by that many pairs of center and biotope ID, the layout ToBytes
		/// writes for both land and sea pieces.
		/// </summary>
		private static List<BiomePieceData> ReadBiomePieces(BinaryDeserializer d)
		{
			int count = d.ReadInt();
			var pieces = new List<BiomePieceData>(count);
			for (int i = 0; i < count; i++)
			{
				Vector2 center = d.ReadVector2();
				pieces.Add(new BiomePieceData(center, new AssetID(d.ReadInt())));
			}
			return pieces;
		}

		internal YlandSettings Clone()
		{
			YlandSettings settings = new YlandSettings();
			// Copies by a round trip through ToBytes, so only serialized fields are copied, and
			// ToBytes may create mCaves and mVeins on this instance. The textures are not in the
			// layout, so the copy shares them by reference.
			settings.FromBytes(ToBytes(), 0, 45);
			settings.mTexture2D = mTexture2D;
			settings.mScreenshot = mScreenshot;
			return settings;
		}

		public DataSource DB { get { return DataSource.Instance; } }
	}
}
