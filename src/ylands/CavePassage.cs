/*
 * Abstract base for cave passages that run straight from a start point to an end point; each
 * subclass supplies its own lists of radii and height ratios. SetParameters draws the wall and
 * floor settings from a passage shape rule. The bounding helpers reduce the radius and
 * height-ratio lists to extreme values, which IsAboveTerrain and InitBiotopeInfo combine with the
 * two end points. GenerateJoints turns each joint rule into one or two CaveJoint entries placed
 * along the segment or at its end. The two points are serialized after the base shape fields.
 */
using UnityEngine;
using System.Collections.Generic;
using ylands.persistence;

namespace ylands {
  public abstract class CavePassage : CaveShape, ICavePassage {
    /// <summary>
    /// Segment ends in world units. Length, the terrain test, the biome info and every joint
    /// position are derived from these two points.
    /// </summary>
    protected Vector3 _startPoint;
    protected Vector3 _endPoint;

    #region Abstract functions
    public abstract int GetRadiusesCount();

    public abstract void SetRadius(int radiusId, float radius);

    public abstract float GetRadius(int radiusId);

    public abstract int GetHeightRatiosCount();

    public abstract void SetHeightRatio(int ratioId, float ratio);

    public abstract float GetHeightRatio(int ratioId);
    #endregion

    public CavePassage() {
    }

    /// <summary>
    /// Only the wall thickness goes to the base. The parameterless constructor leaves both points
    /// at zero until ICavePassage or DoDeserialize sets them.
    /// </summary>
    public CavePassage(Vector3 startPoint, Vector3 endPoint, float wallTransitionThickness) : base(wallTransitionThickness) {
      _startPoint = startPoint;
      _endPoint = endPoint;
    }

    /// <summary>
    /// Recomputed on each read, so it follows later changes to either point, and it is 0 when the
    /// points coincide.
    /// </summary>
    public float Length {
      get {
        return Vector3.Distance(_startPoint, _endPoint);
      }
    }

    /// <summary>
    /// Explicit interface implementation: these accessors can be reached only through an
    /// ICavePassage reference.
    /// </summary>
    Vector3 ICavePassage.StartPoint {
      get {
        return _startPoint;
      }
      set {
        _startPoint = value;
      }
    }

    Vector3 ICavePassage.EndPoint {
      get {
        return _endPoint;
      }
      set {
        _endPoint = value;
      }
    }

    #region Parameters
    /// <summary>
    /// This base version applies only the common randomised settings, and startShape and
    /// caveStructurePassage are passed on for overrides.
    /// </summary>
    public virtual void SetParameters(CaveStructurePassageShape structurePassageShape, CavePassage startShape, CaveStructurePassage caveStructurePassage, FastRandom rnd) {
      InitCommon(structurePassageShape, rnd);
    }

    public virtual void SetParameters(CaveStructurePassageShape structurePassageShape, FastRandom rnd) {
      InitCommon(structurePassageShape, rnd);
    }

    /// <summary>
    /// Each Range call consumes a draw from rnd, so the order of these three draws decides which
    /// values a given generator state yields. Each value falls between the x and y of its rule
    /// range, and the wall noise id is copied without randomness.
    /// </summary>
    private void InitCommon(CaveStructurePassageShape structurePassageShape, FastRandom rnd) {
      FloorSmoothMutliplier = rnd.Range(structurePassageShape.FloorSmoothMutliplierRange.x, structurePassageShape.FloorSmoothMutliplierRange.y);
      FloorPavementDistanceFromWalls = rnd.Range(structurePassageShape.FloorPavementDistanceFromWallsRange.x, structurePassageShape.FloorPavementDistanceFromWallsRange.y);
      WallTransitionThickness = rnd.Range(structurePassageShape.WallTransitionThicknessRange.x, structurePassageShape.WallTransitionThicknessRange.y);
      WallNoise = structurePassageShape.WallNoise.ID;
    }

    #endregion

    #region Bounding box stuff

    /// <summary>
    /// Lowest possible height check for the bounding box.
    /// </summary>
    protected float SmallestHeightRatio {
      // With no height ratios the loop does not run and float.MaxValue is returned, which
      // BiggestRadius then treats as no stretching.
      get {
        float res = float.MaxValue;
        for (int i = 0; i < GetHeightRatiosCount(); i++) {
          res = Mathf.Min(res, GetHeightRatio(i));
        }
        return res;
      }
    }

    /// <summary>
    /// Get the largest radius value of the piece, while also considering the height stretching property.
    /// </summary>
    protected float BiggestRadius {
      get {
        // Starts at -1, so a shape with no radii reports -1.
        float res = -1;
        for (int i = 0; i < GetRadiusesCount(); i++) {
          res = Mathf.Max(res, GetRadius(i));
        }

        // Apply height stretching on the radius. This is needed for the bounding box calculation.
        float heightRation = SmallestHeightRatio;
        // A smallest ratio below 1 squashes the shape vertically, so the radius is enlarged to
        // keep the box covering it: radius 2 with ratio 0.5 gives 4. Ratios of 1 or more leave it
        // unchanged.
        if (heightRation < 1) {
          res = res / heightRation;
        }

        return res;
      }
    }

    /// <summary>
    /// Same loop as BiggestRadius but without height stretching, and it returns float.MaxValue when
    /// there are no radii.
    /// </summary>
    private float SmallestRadius {
      get {
        float res = float.MaxValue;
        for (int i = 0; i < GetRadiusesCount(); i++) {
          res = Mathf.Min(res, GetRadius(i));
        }
        return res;
      }
    }
    #endregion

    /// <summary>
    /// Tests whether the passage, padded by fudge (the stretched biggest radius plus 1), reaches
    /// above the height map; each sample divides x and z by 0.75 and multiplies the height by 0.75.
    /// Example: fudge 4, start y 10 over terrain 20, middle y 12 under 30, end y 14 under 25, so 16
    /// &lt; 30, 14 &lt; 20, 18 &lt; 25, giving false.
    /// </summary>
    public override bool IsAboveTerrain(HeightMapGenerator heightMapGenerator) {
      float fudge = BiggestRadius + 1;
      float terrainHeightStart = heightMapGenerator.GetRealHeight(_startPoint.x / 0.75f, _startPoint.z / 0.75f) * 0.75f;
      float terrainHeightEnd = heightMapGenerator.GetRealHeight(_endPoint.x / 0.75f, _endPoint.z / 0.75f) * 0.75f;
      // The extra 2 units of padding apply only when an end samples a terrain height below 1.
      if (terrainHeightStart < 1 || terrainHeightEnd < 1) {
        // If there is no ground called yet, then only way is the safe one
        if (_startPoint.y + fudge + 2 > terrainHeightStart || _endPoint.y + fudge + 2 > terrainHeightEnd) {
          return true;
        }
      }

      // Check the middle of the passage also
      Vector3 middlePoint = (_startPoint + _endPoint) / 2f;
      float middlePointHeight = heightMapGenerator.GetRealHeight(middlePoint.x / 0.75f, middlePoint.z / 0.75f) * 0.75f;
      if (middlePoint.y + fudge > middlePointHeight) {
        return true;
      }

      // If the ends are always inside ground then that is really the case
      if (_startPoint.y + fudge >= terrainHeightStart) {
        return true;
      }
      if (_endPoint.y + fudge < terrainHeightEnd) {
        return false;
      }

      // Otherwise the ends are always outside of the ground, thus true
      return true;
    }
    /// <summary>
    /// Height min, max and average come from the two ends, and the center is the x/z midpoint
    /// divided by 0.75.
    /// </summary>
    public override void InitBiotopeInfo(CaveBiomePiece caveBiomePiece) {
      caveBiomePiece.heightMin = Mathf.Min(_startPoint.y, _endPoint.y);
      caveBiomePiece.heightMax = Mathf.Max(_startPoint.y, _endPoint.y);
      caveBiomePiece.heightAvg = (_startPoint.y + _endPoint.y) / 2;
      caveBiomePiece.Center = new Vector2((_startPoint.x + _endPoint.x) / 2f / 0.75f, (_startPoint.z + _endPoint.z) / 2f / 0.75f);
      Vector3 direction;
      // Picks the vector from the higher end to the lower one (start to end when heights are
      // equal), so aspect and steepness are measured along the descent.
      if(_startPoint.y < _endPoint.y) {
        direction = _startPoint - _endPoint;
      }
      else {
        direction = _endPoint - _startPoint;
      }
      Vector3 dir3 = direction;
      // Aspect is the unsigned angle, 0 to 180 degrees, between world forward and this horizontal
      // projection; steepness is the angle between the projection and the full vector.
      direction.y = 0;
      direction.Normalize();
      caveBiomePiece.aspect = Vector3.Angle(Vector3.forward, direction);
      caveBiomePiece.orientation = 0;
      caveBiomePiece.aspectOrientation = 0;
      caveBiomePiece.steepness = Vector3.Angle(direction, dir3);
      caveBiomePiece.biggestRadius = BiggestRadius;
      caveBiomePiece.smallestRadius = SmallestRadius;
      // Length times the mean of the extreme radii minus the wall thickness: length 10, radii 3
      // and 1, thickness 1 gives 10 * (2 - 1) = 10.
      caveBiomePiece.projectedArea = dir3.magnitude * ((caveBiomePiece.biggestRadius + caveBiomePiece.smallestRadius) / 2f - WallTransitionThickness);
    }

    /// <summary>
    /// Joints are appended to the shared list in rule order, and joint types with no case add
    /// nothing. Chimney takes one extra draw: down below 0.5, otherwise up.
    /// </summary>
    public override void GenerateJoints(List<CaveJoint> joints, CaveStructurePassageRulePart partRule, CaveStructurePart part, FastRandom rnd, CaveBlueprintShape ownerBlueprint) {
      for (int i = 0; i < partRule.JointRules.Length; i++) {
        CaveStructurePassageJointRule rule = partRule.JointRules[i];        
        switch (rule.JointType) {
          case CavePassageJoints.CrossT:
            AddTCross(ownerBlueprint, joints, rule, rnd);
            break;
          case CavePassageJoints.EndPerpendicularCrossT:
            AddPerpendicularTCrossInTheEnd(ownerBlueprint, joints, rule, rnd);
            break;
          case CavePassageJoints.EndPoint:
            AddEndPoint(ownerBlueprint, joints, rule);
            break;
          case CavePassageJoints.HorizontalBranch:
            AddOneBranch(ownerBlueprint, joints, rule, rnd);
            break;
          case CavePassageJoints.PerpendicularBranch:
            AddPerpendicularBranch(ownerBlueprint, joints, rule, rnd);
            break;
          case CavePassageJoints.Chimney:           
            if (rnd.randomFloatAbs() < 0.5f)
              AddChimneyDown(ownerBlueprint, joints, rule, rnd);
            else
              AddChimneyUp(ownerBlueprint, joints, rule, rnd);
            break;
          case CavePassageJoints.ChimneyThrough:
            AddChimneyThrough(ownerBlueprint, joints, rule, rnd);
            break;
          case CavePassageJoints.ChimneyDown:
            AddChimneyDown(ownerBlueprint, joints, rule, rnd);
            break;
          case CavePassageJoints.ChimneyUp:
            AddChimneyUp(ownerBlueprint, joints, rule, rnd);
            break;
        }
      }
    }

    private void AddChimneyDown(CaveBlueprintShape ownerBlueprint, List<CaveJoint> neighbours, CaveStructurePassageJointRule jointRule, FastRandom rnd) {
      // A random point 20% to 80% of the way from start to end: start (0,0,0), end (10,0,0) and a
      // draw of 0.5 give (5,0,0). The other side-joint helpers use the same placement.
      Vector3 positionForFork = (_endPoint - _startPoint) * rnd.Range(0.2f, 0.8f) + _startPoint;
      neighbours.Add(new CaveJoint(positionForFork, Vector3.down, ownerBlueprint, jointRule));
    }

    private void AddChimneyUp(CaveBlueprintShape ownerBlueprint, List<CaveJoint> neighbours, CaveStructurePassageJointRule jointRule, FastRandom rnd) {
      Vector3 positionForFork = (_endPoint - _startPoint) * rnd.Range(0.2f, 0.8f) + _startPoint;
      neighbours.Add(new CaveJoint(positionForFork, Vector3.up, ownerBlueprint, jointRule));
    }

    private void AddChimneyThrough(CaveBlueprintShape ownerBlueprint, List<CaveJoint> neighbours, CaveStructurePassageJointRule jointRule, FastRandom rnd) {
      Vector3 positionForFork = (_endPoint - _startPoint) * rnd.Range(0.2f, 0.8f) + _startPoint;
      neighbours.Add(new CaveJoint(positionForFork, Vector3.up, ownerBlueprint, jointRule));
      neighbours.Add(new CaveJoint(positionForFork, Vector3.down, ownerBlueprint, jointRule));
    }

    private void AddPerpendicularBranch(CaveBlueprintShape ownerBlueprint, List<CaveJoint> neighbours, CaveStructurePassageJointRule jointRule, FastRandom rnd) {
      Vector3 positionForFork = (_endPoint - _startPoint) * rnd.Range(0.2f, 0.8f) + _startPoint;
      // Crossing world up with the passage direction gives a horizontal normal at right angles to
      // it. For a passage along +x this is (0,0,-1), flipped to (0,0,1) when the draw is below
      // 0.5.
      Vector3 dirOfGateway = Vector3.Cross(Vector3.up, (_endPoint - _startPoint).normalized);
      if (rnd.randomFloatAbs() < 0.5f) dirOfGateway *= -1;
      neighbours.Add(new CaveJoint(positionForFork, dirOfGateway, ownerBlueprint, jointRule));
    }

    private void AddOneBranch(CaveBlueprintShape ownerBlueprint, List<CaveJoint> neighbours, CaveStructurePassageJointRule jointRule, FastRandom rnd) {
      Vector3 positionForFork = (_endPoint - _startPoint) * rnd.Range(0.2f, 0.8f) + _startPoint;
      // The normal is at right angles to the passage, but the random vector decides which way it
      // points around it. It is not normalized, so its length depends on the angle between the two
      // vectors.
      Vector3 randomDirection = rnd.randomVector3f().normalized;
      neighbours.Add(new CaveJoint(positionForFork, Vector3.Cross(randomDirection, (_endPoint - _startPoint).normalized), ownerBlueprint, jointRule));
    }

    private void AddPerpendicularTCrossInTheEnd(CaveBlueprintShape ownerBlueprint, List<CaveJoint> neighbours, CaveStructurePassageJointRule jointRule, FastRandom rnd) {
      // Both joints sit at the end point with opposite horizontal normals, forming a T across the
      // end.
      neighbours.Add(new CaveJoint(_endPoint, Vector3.Cross(Vector3.up, (_endPoint - _startPoint).normalized), ownerBlueprint, jointRule));
      neighbours.Add(new CaveJoint(_endPoint, Vector3.Cross(Vector3.up, -(_endPoint - _startPoint).normalized), ownerBlueprint, jointRule));
    }

    private void AddTCross(CaveBlueprintShape ownerBlueprint, List<CaveJoint> neighbours, CaveStructurePassageJointRule jointRule, FastRandom rnd) {
      // Cross(r, -d) equals -Cross(r, d), so the two joints point opposite ways along one random
      // axis perpendicular to the passage.
      Vector3 randomDirection = rnd.randomVector3f().normalized;
      neighbours.Add(new CaveJoint(_endPoint, Vector3.Cross(randomDirection, (_endPoint - _startPoint).normalized), ownerBlueprint, jointRule));
      neighbours.Add(new CaveJoint(_endPoint, Vector3.Cross(randomDirection, -(_endPoint - _startPoint).normalized), ownerBlueprint, jointRule));
    }

    private void AddEndPoint(CaveBlueprintShape ownerBlueprint, List<CaveJoint> neighbours, CaveStructurePassageJointRule jointRule) {
      Vector3 dir = _endPoint - _startPoint;
      // Placed half a unit back from the end; the normal is the whole start-to-end vector rather
      // than a unit vector.
      neighbours.Add(new CaveJoint(_endPoint - dir.normalized * 0.5f, dir, ownerBlueprint, jointRule));
    }

    /// <summary>
    /// Base fields first, then the two points, and DoDeserialize reads them in the same order.
    /// </summary>
    public override void DoSerialize(BinarySerializer bs) {
      base.DoSerialize(bs);

      bs.Write(_startPoint);
      bs.Write(_endPoint);
    }

    public override void DoDeserialize(BinaryDeserializer bd, int ylandSettingsVersion) {
      base.DoDeserialize(bd, ylandSettingsVersion);

      _startPoint = bd.ReadVector3();
      _endPoint = bd.ReadVector3();
    }
  }
}
