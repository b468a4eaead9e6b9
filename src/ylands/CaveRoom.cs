/*
 * A cave room built from several sub-shapes (ellipsoids when GenerateParts builds them), with a
 * lookup from 12-unit chunk coordinates to the parts that touch each chunk. AddPart numbers,
 * initialises and indexes each part. Distance and pavement queries then read only the parts
 * indexed for the query point's chunk. GenerateParts places a main ellipsoid above a joint plus
 * satellites around it, and GenerateJoints picks exits on random parts that do not fall inside
 * another part. Serialization stores the parts and then the chunk lookup by shape id, which
 * DoDeserialize resolves back to the same part objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ylands.persistence;

namespace ylands {
  public class CaveRoom : CaveShape {
    private List<ICaveShape> _parts;
    /// <summary>
    /// Filled only in AddPart and DoDeserialize. Each list holds the parts that collide with that
    /// chunk.
    /// </summary>
    private Dictionary<VectorI3, List<ICaveShape>> _partsPerCaveChunk;
    private readonly Vector3 CaveChunkDimensions = new Vector3(12f, 12f, 12f);

    #region Init
    public CaveRoom() {
      _parts = new List<ICaveShape>();
      _partsPerCaveChunk = new Dictionary<VectorI3, List<ICaveShape>>();
    }

    public CaveRoom(float wallTransitionThickness) : base(wallTransitionThickness) {
      _parts = new List<ICaveShape>();
      _partsPerCaveChunk = new Dictionary<VectorI3, List<ICaveShape>>();
    }

    public void AddPart(ICaveShape part, YlandNoiseBuildContext noiseBuilder) {
      // Ids start at 1 and follow insertion order. DoDeserialize keys parts by this id, so ids
      // need to be unique within the room.
      part.SetIds((uint)_parts.Count + 1, _caveId);

      HashSet<VectorI3> containingBlocks = new HashSet<VectorI3>();
      // The part's helper variables and noises are initialised before its candidate blocks are
      // collected and tested against each chunk.
      part.InitHelperVariables();
      part.InitNoises(noiseBuilder);
      part.GetContainingBlocks(CaveChunkDimensions, containingBlocks);
      // In order to solve slow voxelisation speed, we rundundantly re-iterate through the parts and their containing blocks.
      // also this logic is tied to CaveBlockData.CaveChunkSize to hide it from other system working on the caves.
      foreach (VectorI3 containingBlockCoord in containingBlocks) {
        // If a given shape doesn't intersect with a chunk to which it's pointing to, we shouldn't store it there.
        // From the system's and the original coder's perspective pointing to a CaveChunk is wrong because it results in wrong calculation during voxelisation.
        if(!CaveBlockData.CollidesWithChunk(part, containingBlockCoord)) {
          continue;
        }
        AddPartIntoChunk(part, containingBlockCoord);
      }
      _parts.Add(part);
    }

    /// <summary>
    /// Creates the chunk's list on first use.
    /// </summary>
    private void AddPartIntoChunk(ICaveShape part, VectorI3 chunkCoords) {
      List<ICaveShape> partsInoneCaveChunk;
      if (!_partsPerCaveChunk.TryGetValue(chunkCoords, out partsInoneCaveChunk)) {
        partsInoneCaveChunk = new List<ICaveShape>();
        _partsPerCaveChunk[chunkCoords] = partsInoneCaveChunk;
      }
      partsInoneCaveChunk.Add(part);
    }
    #endregion

    public override CaveShapeType GetShapeType() {
      return CaveShapeType.Room;
    }

    public override void GetContainingBlocks(Vector3 blockSizes, HashSet<VectorI3> outBlocks) {
      for (int i = 0; i < _parts.Count; i++) {
        _parts[i].GetContainingBlocks(blockSizes, outBlocks);
      }
    }

    /// <summary>
    /// Returns null rather than an empty list when no part touches the chunk containing
    /// worldPosition.
    /// </summary>
    private List<ICaveShape> GetShapes(Vector3 worldPosition) {
      VectorI3 blockAtTheWorldPos = TerrainUtil.GetBlockFromWorldPosition(worldPosition, CaveChunkDimensions);
      List<ICaveShape> shapes;
      if (!_partsPerCaveChunk.TryGetValue(blockAtTheWorldPos, out shapes)) {
        return null;
      }
      return shapes;
    }

    /// <summary>
    /// The chunk is looked up from the first position only, so every position in the batch is
    /// treated as lying in that chunk.
    /// </summary>
    public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId) {
      float dist;
      float maxNegative = float.MinValue;
      float currDist;
      List<ICaveShape> partsInChunk = GetShapes(worldPositions[0]);
      // No parts here, so every output slot gets float.MinValue.
      if(partsInChunk == null) {
        for (int j = 0; j < worldPositions.Length; j++) {
          distances[j + outputOffsetId] = maxNegative;
        }

        return;
      }
      // A single part writes straight into the caller's buffer, and no scratch buffer is needed.
      if (partsInChunk.Count == 1) {
        partsInChunk[0].DistanceToSurface(worldPositions, distances, outputOffsetId);
        return;
      }

      // Scratch buffer with a 4096-slot stripe per part, written at offset i * 4096, so a batch
      // holds at most 4096 positions.
      float[] allDistances = Allocator.MallocArray<float>(partsInChunk.Count * 4096);

      for (int i = 0; i < partsInChunk.Count; i++) {
        partsInChunk[i].DistanceToSurface(worldPositions, allDistances, i * 4096);
      }

      // Merge per position: if any part gives a value of 0 or more, the result is the smallest of
      // them capped at 1; otherwise it is the negative value closest to zero. For example, 0.4 and
      // 2.5 give 0.4, 3 and 5 give 1, and -0.2 and -3 give -0.2.
      for (int j = 0; j < worldPositions.Length; j++) {
        dist = -1;
        maxNegative = float.MinValue;
        for (int i = 0; i < partsInChunk.Count; i++) {
          currDist = allDistances[i * 4096 + j];
          if (currDist >= 0) {
            if (dist < 0) {
              dist = 1;
            }
            dist = Mathf.Min(dist, currDist);
          } else {
            maxNegative = Mathf.Max(maxNegative, currDist);
          }
        }
        if (dist >= 0) {
          distances[j + outputOffsetId] = dist;
        } else {
          distances[j + outputOffsetId] = maxNegative;
        }
      }

      Allocator.FreeArray<float>(allDistances);
    }

    /// <summary>
    /// Strongest membership among the parts indexed for this chunk, or 0 when the chunk has none.
    /// </summary>
    public override float PavementMembership(Vector3 worldPosition) {
      List<ICaveShape> partsInChunk = GetShapes(worldPosition);
      if(partsInChunk == null) {
        return 0;
      }
      float pavement = 0;
      for (int i = 0; i < partsInChunk.Count; i++) {
        pavement = Mathf.Max(pavement, partsInChunk[i].PavementMembership(worldPosition));
      }
      return pavement;
    }

    public override void InitHelperVariables() {
      for (int i = 0; i < _parts.Count; i++) {
        _parts[i].InitHelperVariables();
      }
    }

    /// <summary>
    /// True as soon as any part is above terrain, and false for a room with no parts.
    /// </summary>
    public override bool IsAboveTerrain(HeightMapGenerator heightMapGenerator) {
      for (int i = 0; i < _parts.Count; i++) {
        if (_parts[i].IsAboveTerrain(heightMapGenerator)) {
          return true;
        }
      }
      return false;
    }

    public override void InitBiotopeInfo(CaveBiomePiece caveBiomePiece) {
      if (_parts.Count > 0) {
        _parts[0].InitBiotopeInfo(caveBiomePiece);//rooms are not compatible with biomes atm
      }
    }

    public override void InitNoises(YlandNoiseBuildContext noiseBuilder) {
      for (int i = 0; i < _parts.Count; i++) {
        _parts[i].InitNoises(noiseBuilder);
      }
    }

    /// <summary>
    /// Parts are written with their type tag. The chunk lookup then stores only each part's
    /// ShapeId, so no part is written twice.
    /// </summary>
    public override void DoSerialize(BinarySerializer bs) {
      base.DoSerialize(bs);

      bs.Write(_parts.Count);
      foreach (var part in _parts) {
        Serialize(bs, part);
      }

      bs.Write(_partsPerCaveChunk.Count);
      foreach (var item in _partsPerCaveChunk) {
        bs.Write(item.Key);
        bs.Write(item.Value.Count);
        for (int i = 0; i < item.Value.Count; i++) {
          bs.Write(item.Value[i].ShapeId);
        }
      }
    }

    public override void DoDeserialize(BinaryDeserializer bd, int ylandSettingsVersion) {
      base.DoDeserialize(bd, ylandSettingsVersion);

      // Parts are rebuilt first so chunk entries can be resolved by ShapeId to the same instances;
      // an id not in dict makes the indexer throw KeyNotFoundException.
      Dictionary<uint, ICaveShape> dict = new Dictionary<uint, ICaveShape>();
      int partsCount = bd.ReadInt();
      for (int i = 0; i < partsCount; i++) {
        ICaveShape part = Deserialize(bd, ylandSettingsVersion);
        _parts.Add(part);
        dict[part.ShapeId] = part;
      }

      int dictCount = bd.ReadInt();
      for (int i = 0; i < dictCount; i++) {
        List<ICaveShape> partsInoneCaveChunk = new List<ICaveShape>();
        var key = bd.ReadVectorI3();
        int valueCount = bd.ReadInt();
        for (int j = 0; j < valueCount; j++) {
          var caveId = bd.ReadUInt();
          partsInoneCaveChunk.Add(dict[caveId]);
        }
        _partsPerCaveChunk[key] = partsInoneCaveChunk;
      }
    }

    #region Procedural cave generation
    public override void GenerateJoints(List<CaveJoint> joints, CaveStructurePassageRulePart partRule, CaveStructurePart part, FastRandom rnd, CaveBlueprintShape ownerBlueprint) {
      // Weighted pick of the exit count: one draw is compared against the running sum of
      // percentages. With weights 0.5, 0.3 and 0.2 for 2, 3 and 4 exits, a draw of 0.6 passes 0.5
      // and stops at 0.8, giving 3. A draw at or above the total leaves 0 exits. If part is not a
      // CaveStructureRoom, roomShape is null.
      CaveStructureRoom roomShape = part as CaveStructureRoom;
      int exitCount = 0;
      float exitCountDice = rnd.randomFloatAbs();
      float weightSum = 0;
      for (int i = 0; i < roomShape.ExitCount.Length; i++) {
        weightSum += roomShape.ExitCount[i].Percentage;
        if (exitCountDice < weightSum) {
          exitCount = roomShape.ExitCount[i].ExitCount;
          break;
        }
      }

      // One retry budget is shared by all exits: 3 exits and 4 parts give 24 tries. A joint is
      // kept only if the budget is still positive after its final try, and once the budget runs
      // out, later exits are not added.
      int maximumGenerationTries = exitCount * _parts.Count * 2;
      int chosenPartId = 0;
      for (int i = 0; i < exitCount; i++) {
        CaveJoint tempJoint;

        do {
          maximumGenerationTries--;
          tempJoint = GenerateRandomJoint(rnd, out chosenPartId, ownerBlueprint);
        } while (CheckIsInsideOtherShape(tempJoint.Position, chosenPartId) && maximumGenerationTries > 0);

        if (maximumGenerationTries > 0)
          joints.Add(tempJoint);
      }

    }

    /// <summary>
    /// shapeId here is an index into _parts, not a ShapeId, and the part that produced the joint is
    /// skipped. Every other part is cast to ICaveRoom, so a part lacking that interface throws
    /// InvalidCastException.
    /// </summary>
    private bool CheckIsInsideOtherShape(Vector3 position, int shapeId) {
      for (int i = 0; i < _parts.Count; i++) {
        if (i == shapeId) {
          continue;
        }
        if (((ICaveRoom)_parts[i]).ContainsPoint(position)) {
          return true;
        }
      }
      return false;
    }

    private CaveJoint GenerateRandomJoint(FastRandom random, out int partId, CaveBlueprintShape ownerBlueprint) {
      // Index drawn from [0, _parts.Count), the same half-open range noted in GenerateParts.
      partId = random.Range(0, _parts.Count);
      return ((ICaveRoom)_parts[partId]).GenerateRandomJoint(random, ownerBlueprint);
    }

    public override Vector3 GetRandomAnimalSpawnPoint(FastRandom random) {
      // Delegates to one randomly chosen part.
      return _parts[random.Range(0, _parts.Count)].GetRandomAnimalSpawnPoint(random);
    }

    /// <summary>
    /// Draws each randomised setting from the rule's ranges in a fixed order, then calls AddPart,
    /// which initialises and indexes the part as it stands at that moment.
    /// </summary>
    private void InitAndAddRoomPart(CaveEllipsoidBase part, CaveStructureRoomEllipsoidBase rule, FastRandom rnd, YlandNoiseBuildContext noiseBuilder) {
      part.FloorNoiseMultiplier = rnd.Range(rule.FloorNoiseMultiplierRange.x, rule.FloorNoiseMultiplierRange.y);
      part.CeilingNoiseMultiplier = rnd.Range(rule.CeilingNoiseMultiplierRange.x, rule.CeilingNoiseMultiplierRange.y);
      part.FloorNoiseID = rule.FloorNoise.ID;
      part.CeilingNoiseID = rule.CeilingNoise.ID;
      part.WallNoise = rule.WallNoise.ID;
      part.WallTransitionThickness = rnd.Range(rule.WallTransitionThicknessRange.x, rule.WallTransitionThicknessRange.y);
      part.FloorSmoothMutliplier = rnd.Range(rule.FloorSmoothMutliplierRange.x, rule.FloorSmoothMutliplierRange.y);
      part.FloorPavementDistanceFromWalls = rnd.Range(rule.FloorPavementDistanceFromWallsRange.x, rule.FloorPavementDistanceFromWallsRange.y);
      AddPart(part, noiseBuilder);
    }

    internal void GenerateParts(CaveJoint joint, CaveStructureRoom room, FastRandom rnd, YlandNoiseBuildContext noiseBuilder) {
      CaveStructureRoomEllipsoidBase roomShape = room.MainShape as CaveStructureRoomEllipsoidBase;

      // Overall room height. It sets how far the main part sits from the joint, the main part's
      // vertical size, and the vertical spread of the satellites.
      float totalHeight = rnd.Range(roomShape.HeightRange.x, roomShape.HeightRange.y);
      int partCount = rnd.Range(room.PartCountRange.x, room.PartCountRange.y + 1); //[a;b) random range
      List<float> angles = new List<float>();

      // Pushed totalHeight along the joint normal, then pulled back 3: joint (0,0,0), normal up
      // and height 8 give a center of (0,5,0).
      Vector3 mainPartPosition = joint.Position + joint.Normal * totalHeight;
      Vector3 trCirclePosition = mainPartPosition - joint.Normal * 3; //Minimize the amount of weird shape in the room.
      CaveEllipsoidBase mainEllipsoid = roomShape.CreateShape(trCirclePosition, new Vector3(rnd.Range(roomShape.WidthRange.x, roomShape.WidthRange.y), totalHeight, rnd.Range(roomShape.DepthRange.x, roomShape.DepthRange.y)), 1);
      InitAndAddRoomPart(mainEllipsoid, roomShape, rnd, noiseBuilder);
      // The room adopts the main part's wall noise as its own.
      WallNoise = mainEllipsoid.WallNoise;

      // Angle-search budget for each satellite, e.g. 3 satellites give 27 tries each. A satellite
      // with no valid angle is dropped, so fewer than partCount may be added.
      int totalAttempts = partCount * partCount * 3;
      for (int i = 0; i < partCount; i++) {
        CaveStructureRoomEllipsoidBase chosenType = room.PartShape[rnd.Range(0, room.PartShape.Length)] as CaveStructureRoomEllipsoidBase;
        float angleBetweenAttachments = -1;
        int tries = 0;
        for (; tries < totalAttempts; tries++) {
          angleBetweenAttachments = rnd.Range(0, 360f);

          bool goodPosition = true;
          for (int j = 0; j < angles.Count; j++) {
            // Attachments must be at least 15 degrees apart, on either side.
            if (Mathf.Abs(Mathf.DeltaAngle(angles[j], angleBetweenAttachments)) < 15) {
              goodPosition = false;
              break;
            }
          }

          if (goodPosition)
            break;
        }
        // Equal only when the search ran out without breaking.
        if (tries == totalAttempts)
          continue;
        angles.Add(angleBetweenAttachments);

        float heightOfFloor = rnd.Range(-totalHeight, totalHeight);
        float localHeight = rnd.Range(chosenType.HeightRange.x, chosenType.HeightRange.y);
        // The center lies on a horizontal circle around the main center, at radius localHeight
        // times a draw in [1.25, 2.25], and is then shifted up or down by up to totalHeight. Angle
        // 90 gives direction (0,0,1), so localHeight 4 and factor 2 put it 8 units along z.
        Vector3 spherePos = trCirclePosition + new Vector3(Mathf.Cos(angleBetweenAttachments * Mathf.Deg2Rad), 0, Mathf.Sin(angleBetweenAttachments * Mathf.Deg2Rad)) * localHeight * rnd.Range(1.25f, 2.25f);
        spherePos.y += heightOfFloor;
        CaveEllipsoidBase ellipsoid = chosenType.CreateShape(spherePos, new Vector3(rnd.Range(chosenType.WidthRange.x, chosenType.WidthRange.y), localHeight, rnd.Range(chosenType.DepthRange.x, chosenType.DepthRange.y)), 1);
        InitAndAddRoomPart(ellipsoid, chosenType, rnd, noiseBuilder);
      }
      // Set on the room itself after all parts are added; the parts keep their own drawn values.
      FloorSmoothMutliplier = 0.2f;
    }


    /// <summary>
    /// Union of the bounds of ellipsoid parts only; when there are none, a default Bounds at the
    /// origin with zero size is returned.
    /// </summary>
    internal Bounds GetBounds() {
      Bounds bounds = new Bounds();
      bool first = true;
      foreach (var part in _parts) {
        var ellipsoidPart = part as CaveEllipsoidBase;
        if (ellipsoidPart != null) {
          if (first) {
            bounds = ellipsoidPart.Bounds;
            first = false;
          }
          else {
            bounds.Encapsulate(ellipsoidPart.Bounds);
          }
        }
      }
      return bounds;
    }
    #endregion
  }
}
