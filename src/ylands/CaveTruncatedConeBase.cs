/*
 * Shared state and behaviour for passages defined by an axis segment, a start and end radius, and
 * a start and end height ratio; subclasses supply the field shape in DistanceToSurface.
 * InitHelperVariables turns the endpoints, radii, height ratios and wall thickness into cached
 * deltas, lengths and u bounds that the distance and pavement code read, so it must be rerun
 * whenever those inputs change. The class also computes pavement membership on the passage floor
 * and lists the terrain blocks the passage may touch. It serializes the four shape values, picks
 * animal spawn points, and randomises radii and height ratios from a passage shape description,
 * optionally continuing from a preceding passage.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public abstract class CaveTruncatedConeBase : CavePassage
    {
        /// <summary>
        /// Radii at the two axis endpoints; subclasses interpolate between them by u.
        /// </summary>
        protected float _radiusStartPoint;
        protected float _radiusEndPoint;

        /// <summary>
        /// Per-endpoint height ratios, interpolated along u and used to shape the vertical part of
        /// distances.
        /// </summary>
        protected float _heightRatioStartPoint;
        protected float _heightRatioEndPoint;

        /// <summary>
        /// Cached by InitHelperVariables; none of the fields from here on is serialized by this
        /// class.
        /// </summary>
        protected Vector3 _direction;
        protected float _directionSqrMagnitude;
        protected float _directionMagnitude;
        protected float _radiusDelta;
        protected float _heightRatioDelta;
        protected float _freeSpaceRadiusStartPoint;
        protected float _freeSpaceRadiusEndPoint;
        protected float _freeSpaceRadiusDelta;
        protected float _pavementHalfWidthStartPoint;
        protected float _pavementHalfWidthDelta;
        /// <summary>
        /// Axis parameter limits beyond which DistanceToSurface reports -2; subclasses may widen
        /// them.
        /// </summary>
        protected float _outerMinU;
        protected float _outerMaxU;

        public CaveTruncatedConeBase()
        {
        }

        public CaveTruncatedConeBase(Vector3 startPoint, Vector3 endPoint, float radiusStartPoint, float radiusEndPoint,
            float wallTransitionThickness)
            : base(startPoint, endPoint, wallTransitionThickness)
        {
            _startPoint = startPoint;
            _endPoint = endPoint;
            _radiusStartPoint = radiusStartPoint;
            _radiusEndPoint = radiusEndPoint;
            // The height ratios are still at their defaults here, so the cached height ratio delta
            // reflects them until InitHelperVariables runs again.
            InitHelperVariables();
        }

        public override void InitHelperVariables()
        {
            _direction = _endPoint - _startPoint;
            _directionSqrMagnitude = _direction.sqrMagnitude;
            _directionMagnitude = Mathf.Sqrt(_directionSqrMagnitude);
            // The free space radius is the wall radius minus WallTransitionThickness, so the wall
            // band spans exactly one thickness.
            _freeSpaceRadiusStartPoint = _radiusStartPoint - WallTransitionThickness;
            _freeSpaceRadiusEndPoint = _radiusEndPoint - WallTransitionThickness;
            _freeSpaceRadiusDelta = _freeSpaceRadiusEndPoint - _freeSpaceRadiusStartPoint;
            _radiusDelta = _radiusEndPoint - _radiusStartPoint;
            _heightRatioDelta = _heightRatioEndPoint - _heightRatioStartPoint;
            // The pavement half width stays FloorPavementDistanceFromWalls away from the walls at
            // each end and is interpolated in between.
            _pavementHalfWidthStartPoint = _radiusStartPoint - FloorPavementDistanceFromWalls;
            _pavementHalfWidthDelta = (_radiusEndPoint - FloorPavementDistanceFromWalls) - _pavementHalfWidthStartPoint;
            // Example: a 20 unit axis gives _outerMinU = -0.1 and _outerMaxU = 1.1, which is 2
            // units beyond each end.
            _outerMinU = -2 / _directionMagnitude;
            _outerMaxU = -_outerMinU + 1;
        }

        public override float PavementMembership(Vector3 worldPosition)
        {
            // u is projected in XZ only and divided by the flat squared length, so the pavement
            // follows the axis in plan view on a sloped passage too.
            float flatSqrMagnitude = _direction.x * _direction.x + _direction.z * _direction.z;
            // A vertical axis has no flat length and uses u = 0.
            float u = flatSqrMagnitude > 0f ? ((worldPosition.x - _startPoint.x) * _direction.x
                   + (worldPosition.z - _startPoint.z) * _direction.z) / flatSqrMagnitude : 0f;
            // The closest point uses the full direction, so its height follows the slope of the
            // axis at that plan position.
            Vector3 cylinderAxisClosestPoint = _startPoint + u * _direction;

            float radius = _radiusStartPoint + _radiusDelta * u;
            if (cylinderAxisClosestPoint.y < worldPosition.y)
                return 0; // We don't want pavement above floor level.
            float sqrDistanceFromAxis = VectorUtil.FlatDistanceSqr(cylinderAxisClosestPoint, worldPosition);

            float pavementHalfWidth = _pavementHalfWidthStartPoint + u * _pavementHalfWidthDelta;
            if (sqrDistanceFromAxis > pavementHalfWidth * pavementHalfWidth)
                return 0; // Too far from axis, no pavement here.
            
            float yScale = _heightRatioStartPoint + u * _heightRatioDelta;
            // Vertical half-height of the circular section at this horizontal offset, later scaled
            // by yScale; offsetFromTerrainSurface is positive when the sample lies above that
            // curved floor.
            float flatDistanceFromCenter = Mathf.Sqrt(radius * radius - sqrDistanceFromAxis);
            // Example: radius 4, sample directly below the axis at 3 units, yScale 1: floor depth
            // 4 and offset 1, so with FloorHeight 2 the membership is 0.5.
            float offsetFromTerrainSurface = (flatDistanceFromCenter * yScale) - (cylinderAxisClosestPoint.y - worldPosition.y);

            // Fade to 'no pavement' if we're more than 'FloorHeight' away from horizontal floor level.
            // Since we're never a cylinder but a flattened version of it (cigar shape), the height alone is not representative of the shape.
            return Mathf.Clamp01(1f - offsetFromTerrainSurface / FloorHeight);
        }

        public override void GetContainingBlocks(Vector3 blockSizes, HashSet<VectorI3> outBlocks)
        {
            float radius = BiggestRadius;
            // 21 sample offsets: the centre, the 12 edge midpoints and the 8 corners of a cube
            // reaching BiggestRadius from it.
            Vector3[] offsets = new Vector3[21] {
                new Vector3(0, 0, 0),
                new Vector3(0, radius, radius), new Vector3(0, radius, -radius), new Vector3(0, -radius, radius), new Vector3(0, -radius, -radius),  // Y-Z
                new Vector3(radius, 0, radius), new Vector3(radius, 0, -radius), new Vector3(-radius, 0, radius), new Vector3(-radius, 0, -radius),  // X-Z
                new Vector3(radius, radius, 0), new Vector3(radius, -radius, 0), new Vector3(-radius, radius, 0), new Vector3(-radius, -radius, 0),  // X-Y
                new Vector3(radius, radius, radius), new Vector3(radius, radius, -radius), new Vector3(radius, -radius, radius), new Vector3(radius, -radius, -radius),  // Corners
                new Vector3(-radius, radius, radius), new Vector3(-radius, radius, -radius), new Vector3(-radius, -radius, radius), new Vector3(-radius, -radius, -radius)
            };

            Vector3 directionNormalized = _direction.normalized;
            float distance = Mathf.Sqrt(_directionSqrMagnitude);
            // One sample station per FloorHeight along the axis, starting at the start point. For
            // example, length 10 and FloorHeight 3 give stations at 0, 3 and 6, and the end point
            // is added separately below. The set drops duplicate blocks.
            int samples = Mathf.FloorToInt(distance / FloorHeight);
            for (int i = 0; i < samples; ++i)
            {
                for (int j = 0; j < offsets.Length; ++j)
                {
                    outBlocks.Add(TerrainUtil.GetBlockFromWorldPosition(_startPoint + offsets[j] + directionNormalized * i * FloorHeight, blockSizes));
                }
            }

            for (int i = 0; i < offsets.Length; ++i)
            {
                outBlocks.Add(TerrainUtil.GetBlockFromWorldPosition(_endPoint + offsets[i], blockSizes));
            }
        }

        public override void DoSerialize(BinarySerializer bs)
        {
            // Written after the base fields and read back in the same order by DoDeserialize; the
            // cached helper values are not stored.
            base.DoSerialize(bs);
            bs.Write(_radiusStartPoint);
            bs.Write(_radiusEndPoint);
            bs.Write(_heightRatioStartPoint);
            bs.Write(_heightRatioEndPoint);
        }

        public override void DoDeserialize(BinaryDeserializer bd, int ylandSettingsVersion)
        {
            // Reads the four shape values in write order; the values cached by InitHelperVariables
            // depend on them and are not restored here.
            base.DoDeserialize(bd, ylandSettingsVersion);
            _radiusStartPoint = bd.ReadFloat();
            _radiusEndPoint = bd.ReadFloat();
            _heightRatioStartPoint = bd.ReadFloat();
            _heightRatioEndPoint = bd.ReadFloat();
        }

        public override Vector3 GetRandomAnimalSpawnPoint(FastRandom random)
        {
            // u is scaled into a 0.6 wide band starting at 0.2 of the axis, which for a random
            // value in 0..1 keeps spawns away from both ends.
            float u = random.randomFloatAbs() * 0.6f + 0.2f;
            float radius = _radiusStartPoint + u * (_radiusEndPoint - _radiusStartPoint);
            Vector3 cylinderAxisClosestPoint = _startPoint + u * (_endPoint - _startPoint);
            // Horizontal offset scaled to a quarter of the local radius; the height stays on the
            // axis.
            Vector2 random2D = random.randomFullCircle() * radius / 4;
            cylinderAxisClosestPoint.x += random2D.x;
            cylinderAxisClosestPoint.z += random2D.y;
            return cylinderAxisClosestPoint;
        }

        public override int GetRadiusesCount()
        {
            return 2;
        }

        public override void SetRadius(int radiusId, float radius)
        {
            // Id 0 selects the start radius; any other id selects the end radius.
            if (radiusId == 0)
                _radiusStartPoint = radius;
            else
                _radiusEndPoint = radius;
        }
        public override float GetRadius(int radiusId)
        {
            if (radiusId == 0)
                return _radiusStartPoint;
            else
                return _radiusEndPoint;
        }

        public override int GetHeightRatiosCount()
        {
            return 2;
        }

        public override void SetHeightRatio(int ratioId, float ratio)
        {
            // Id 0 selects the start ratio; any other id selects the end ratio.
            if (ratioId == 0)
                _heightRatioStartPoint = ratio;
            else
                _heightRatioEndPoint = ratio;
        }
        public override float GetHeightRatio(int ratioId)
        {
            if (ratioId == 0)
                return _heightRatioStartPoint;
            else
                return _heightRatioEndPoint;
        }

        /// <summary>
        /// Continues from a preceding passage: the start radius is that passage's last radius plus
        /// a random variance, clamped to this shape's start range. Expects structurePassageShape to
        /// be a CaveStructurePassageTruncatedConeBase. Neither overload refreshes the cached helper
        /// values.
        /// </summary>
        public override void SetParameters(CaveStructurePassageShape structurePassageShape, CavePassage startShape, CaveStructurePassage caveStructurePassage, FastRandom rnd)
        {
            CaveStructurePassageTruncatedConeBase truncatedCone = structurePassageShape as CaveStructurePassageTruncatedConeBase;
            _radiusStartPoint = startShape.GetRadius(startShape.GetRadiusesCount() - 1) +
                rnd.Range(caveStructurePassage.RadiusVariance.x, caveStructurePassage.RadiusVariance.y);
            _radiusStartPoint = Mathf.Clamp(_radiusStartPoint, truncatedCone.RadiusStartPointRange.x, truncatedCone.RadiusStartPointRange.y);

            if (truncatedCone.RadiusEndPointRange.x == truncatedCone.RadiusEndPointRange.y && truncatedCone.RadiusEndPointRange.x == 0)
            {
                // If we've not set the end radius range, use the delta range to determine that.
                _radiusEndPoint = _radiusStartPoint + rnd.Range(truncatedCone.RadiusDeltaRange.x, truncatedCone.RadiusDeltaRange.y);
            }
            else
            {
                // An end range other than (0, 0) is used directly, and unlike the start radius the
                // result is not clamped.
                _radiusEndPoint = rnd.Range(truncatedCone.RadiusEndPointRange.x, truncatedCone.RadiusEndPointRange.y);
            }

            // Height ratios follow the same rules as the radii: continue from the predecessor,
            // clamp, then apply the (0, 0) end-range rule.
            _heightRatioStartPoint = startShape.GetHeightRatio(startShape.GetHeightRatiosCount() - 1) +
                rnd.Range(caveStructurePassage.HeightRatioVariance.x, caveStructurePassage.HeightRatioVariance.y);
            _heightRatioStartPoint = Mathf.Clamp(_heightRatioStartPoint, truncatedCone.HeightRatioStartPointRange.x, truncatedCone.HeightRatioStartPointRange.y);

            if (truncatedCone.HeightRatioEndPointRange.x == truncatedCone.HeightRatioEndPointRange.y && truncatedCone.HeightRatioEndPointRange.x == 0)
            {
                _heightRatioEndPoint = _heightRatioStartPoint + rnd.Range(truncatedCone.HeightRatioDeltaRange.x, truncatedCone.HeightRatioDeltaRange.y);
            }
            else
            {
                _heightRatioEndPoint = rnd.Range(truncatedCone.HeightRatioEndPointRange.x, truncatedCone.HeightRatioEndPointRange.y);
            }
        }

        /// <summary>
        /// Variant without a predecessor: the start values are drawn directly from their ranges,
        /// and the end values follow the same (0, 0) rule.
        /// </summary>
        public override void SetParameters(CaveStructurePassageShape structurePassageShape, FastRandom rnd)
        {
            CaveStructurePassageTruncatedConeBase truncatedCone = structurePassageShape as CaveStructurePassageTruncatedConeBase;
            _radiusStartPoint = rnd.Range(truncatedCone.RadiusStartPointRange.x, truncatedCone.RadiusStartPointRange.y);

            if (truncatedCone.RadiusEndPointRange.x == truncatedCone.RadiusEndPointRange.y && truncatedCone.RadiusEndPointRange.x == 0)
            {
                _radiusEndPoint = _radiusStartPoint + rnd.Range(truncatedCone.RadiusDeltaRange.x, truncatedCone.RadiusDeltaRange.y);
            }
            else
            {
                _radiusEndPoint = rnd.Range(truncatedCone.RadiusEndPointRange.x, truncatedCone.RadiusEndPointRange.y);
            }

            _heightRatioStartPoint = rnd.Range(truncatedCone.HeightRatioStartPointRange.x, truncatedCone.HeightRatioStartPointRange.y);

            if (truncatedCone.HeightRatioEndPointRange.x == truncatedCone.HeightRatioEndPointRange.y && truncatedCone.HeightRatioEndPointRange.x == 0)
            {
                _heightRatioEndPoint = _heightRatioStartPoint + rnd.Range(truncatedCone.HeightRatioDeltaRange.x, truncatedCone.HeightRatioDeltaRange.y);
            }
            else
            {
                _heightRatioEndPoint = rnd.Range(truncatedCone.HeightRatioEndPointRange.x, truncatedCone.HeightRatioEndPointRange.y);
            }
        }
    }
}
