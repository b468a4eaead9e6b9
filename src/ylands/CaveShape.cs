/*
 * Shared base for the cave shapes. It stores the shape and cave ids and the wall, floor, noise,
 * vein and biotope settings that generators assign, declares the geometry queries each shape
 * implements, and handles polymorphic persistence. Serialize writes a one-byte shape type followed
 * by DoSerialize. Deserialize reads that byte, builds the matching empty shape, lets it read its
 * fields and then calls InitHelperVariables. The subclasses here call the base DoSerialize and
 * DoDeserialize first, so these fields lead each record.
 */
using UnityEngine;
using System.Collections.Generic;
using ylands.persistence;
using System;

namespace ylands {
  public abstract partial class CaveShape : ICaveShape {
    protected const float FloorHeight = 1.5f;

    #region Variables
    protected uint _shapeId;
    protected uint _caveId;
    private float _wallTransitionThickness;
    private AssetID _wallNoise;
    private bool _doNotChangeWallVoxelType;
    private float _floorSmoothMutliplier;
    private float _floorPavementDistanceFromWalls;
    private AssetID _vein;
    private AssetID _biotopeId;
    #endregion

    #region Abstract functions listing

    public abstract CaveShapeType GetShapeType();

    // blocksize represents the argument to divide position-s, where position is a world input position
    public abstract void GetContainingBlocks(Vector3 blockSizes, HashSet<VectorI3> outBlocks);
    public abstract void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId);
    public abstract float PavementMembership(Vector3 worldPosition);
    public abstract void InitHelperVariables();
    public abstract bool IsAboveTerrain(HeightMapGenerator heightMapGenerator);
    public abstract void InitBiotopeInfo(CaveBiomePiece caveBiomePiece);

    // Generation of sub-stuff; the parts of a room make no joints of their own, the room picks them
    public virtual void GenerateJoints(List<CaveJoint> joints, CaveStructurePassageRulePart partRule, CaveStructurePart part, FastRandom rnd, CaveBlueprintShape ownerBlueprint) {
    }

    // Animal spawn
    public abstract Vector3 GetRandomAnimalSpawnPoint(FastRandom random);
    #endregion

    #region Init
    /// <summary>
    /// Defaults for a shape built empty, such as one from CreateShape before DoDeserialize
    /// overwrites them.
    /// </summary>
    public CaveShape() {
      _wallTransitionThickness = 1f;
      _floorSmoothMutliplier = 0.1f;
      _floorPavementDistanceFromWalls = 0.75f;
      _wallNoise = YNoise.DefaultCaveWallNoise;
    }

    /// <summary>
    /// Sets only the thickness; the floor values and the wall noise keep their type defaults rather
    /// than the values above.
    /// </summary>
    public CaveShape(float wallTransitionThickness) {
      _wallTransitionThickness = wallTransitionThickness;
    }
    #endregion

    #region Properties
    public uint ShapeId {
      get {
        return _shapeId;
      }
    }

    public AssetID WallNoise {
      get {
        return _wallNoise;
      }
      set {
        _wallNoise = value;
      }
    }

    public AssetID Vein {
      get {
        return _vein;
      }
      set {
        _vein = value;
      }
    }

    public float WallTransitionThickness {
      // Public setter but protected getter: outside code can assign it, while only shape classes
      // can read it.
      protected get {
        return _wallTransitionThickness;
      }
      set {
        _wallTransitionThickness = value;
      }
    }

    public bool DoNotChangeWallVoxelType {
      get {
        return _doNotChangeWallVoxelType;
      }
      set {
        _doNotChangeWallVoxelType = value;
      }
    }

    public AssetID BiotopeId {
      get {
        return _biotopeId;
      }
      set {
        _biotopeId = value;
      }
    }

    public float FloorSmoothMutliplier {
      get {
        return _floorSmoothMutliplier;
      }
      set {
        _floorSmoothMutliplier = value;
      }
    }

    public float FloorPavementDistanceFromWalls {
      protected get {
        return _floorPavementDistanceFromWalls;
      }
      set {
        _floorPavementDistanceFromWalls = value;
      }
    }
    #endregion

    /// <summary>
    /// CaveRoom.AddPart calls this to number each part within its room.
    /// </summary>
    public void SetIds(uint shapeId, uint caveId) {
      _shapeId = shapeId;
      _caveId = caveId;
    }

    public virtual void InitNoises(YlandNoiseBuildContext noiseBuilder) {
    }

    // Debug function
    public bool IsPartlyAboveTerrain(HeightMapGenerator heightMapGenerator) {
      // Checks the top center of each 5-unit block the shape reports; block (2,3,-1) is tested at
      // (12.5, 20, -2.5). Returns true as soon as one such point is above the terrain height,
      // sampled with the same 0.75 scaling as IsAboveTerrain.
      Vector3 worldDelta = new Vector3(5f, 5f, 5f);
      HashSet<VectorI3> containingBlocks = new HashSet<VectorI3>(); 
      GetContainingBlocks(worldDelta, containingBlocks);

      Vector3 tempPos = new Vector3();
      foreach (VectorI3 coords in containingBlocks) {
        tempPos.x = (coords.x + 0.5f) * 5f;
        tempPos.y = (coords.y + 1) * 5f;
        tempPos.z = (coords.z + 0.5f) * 5f;
        if (tempPos.y > heightMapGenerator.GetRealHeight(tempPos.x / 0.75f, tempPos.z / 0.75f) * 0.75f) {
          return true;
        }
      }
      return false;
    }

    #region Serialization and deserialization
    /// <summary>
    /// Field order here must match DoDeserialize exactly: AssetIDs are written as ints, with
    /// biotope before vein.
    /// </summary>
    public virtual void DoSerialize(BinarySerializer bs) {
      bs.Write(_shapeId);
      bs.Write(_caveId);
      bs.Write(_wallTransitionThickness);
      bs.Write((int)_wallNoise);
      bs.Write(_doNotChangeWallVoxelType);
      bs.Write(_floorSmoothMutliplier);
      bs.Write(_floorPavementDistanceFromWalls);
      bs.Write((int)_biotopeId);
      bs.Write((int)_vein);
    }

    public virtual void DoDeserialize(BinaryDeserializer bd, int ylandSettingsVersion) {
      _shapeId = bd.ReadUInt();
      _caveId = bd.ReadUInt();
      _wallTransitionThickness = bd.ReadFloat();
      _wallNoise = new AssetID(bd.ReadInt());
      _doNotChangeWallVoxelType = bd.ReadBool();
      _floorSmoothMutliplier = bd.ReadFloat();
      _floorPavementDistanceFromWalls = bd.ReadFloat();
      _biotopeId = new AssetID(bd.ReadInt());
      _vein = new AssetID(bd.ReadInt());
    }

    /// <summary>
    /// The leading type byte lets Deserialize choose the concrete class before any of its fields
    /// are read.
    /// </summary>
    public static void Serialize(BinarySerializer bs, ICaveShape shape) {
      bs.Write((byte)shape.GetShapeType());
      shape.DoSerialize(bs);
    }

    /// <summary>
    /// Maps each stored type tag to an empty instance; a tag without a case throws
    /// NotImplementedException.
    /// </summary>
    private static ICaveShape CreateShape(CaveShapeType shapeType) {
      ICaveShape shape = null;
      switch (shapeType) {
        case CaveShapeType.Block:
          shape = new CaveBlock();
          break;
        case CaveShapeType.Cylinder:
          shape = new CaveCylinder();
          break;
        case CaveShapeType.CylinderWithRoundEnds:
          shape = new CaveCylinderWithRoundEnds();
          break;
        case CaveShapeType.TruncatedCone:
          shape = new CaveTruncatedCone();
          break;
        case CaveShapeType.TruncatedConeWithRoundEnds:
          shape = new CaveTruncatedConeWithRoundEnds();
          break;
        case CaveShapeType.TruncatedPyramid:
          shape = new CaveTruncatedPyramid();
          break;
        case CaveShapeType.Room:
          shape = new CaveRoom();
          break;
        case CaveShapeType.Ellipsoid:
          shape = new CaveEllipsoid();
          break;
        case CaveShapeType.AABB:
          shape = new CaveAABB();
          break;
        case CaveShapeType.Diamond:
          shape = new CaveDiamond();
          break;
        default:
          throw new System.NotImplementedException();
      }
      return shape;
    }

    public static ICaveShape Deserialize(BinaryDeserializer bd, int ylandSettingsVersion) {
      CaveShapeType shapeType = (CaveShapeType)bd.ReadByte();
      ICaveShape shape = CreateShape(shapeType);
      shape.DoDeserialize(bd, ylandSettingsVersion);
      // Derived helper values are recomputed from the freshly read fields before the shape is
      // returned.
      shape.InitHelperVariables();
      return shape;
    }
    #endregion
  }
}
