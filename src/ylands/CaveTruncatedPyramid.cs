/*
 * Cave passage with a square cross-section: it takes the largest of the absolute x,
 * height-ratio-scaled y and z offsets from the axis point, so the radii act as half sizes of a box
 * aligned with the world axes. Half size and free space half size are interpolated along u, and
 * extrapolated past the ends, while samples past the ends get the same flat cap falloff as the
 * truncated cone. Inside the segment, the last WallTransitionThickness of axis length at each end
 * is pushed toward 1, closing the passage with a ramp. InitHelperVariables sets those end limits,
 * which are also serialized after the base fields.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public class CaveTruncatedPyramid : CaveTruncatedConeBase
    {
        private float _minU;
        private float _maxU;

        public CaveTruncatedPyramid()
        {
        }

        public CaveTruncatedPyramid(Vector3 startPoint, Vector3 endPoint, float halfSizeStartPoint, float halfSizeEndPoint,
            float wallTransitionThickness)
            : base(startPoint, endPoint, halfSizeStartPoint, halfSizeEndPoint, wallTransitionThickness)
        {
        }

        public override void InitHelperVariables()
        {
            base.InitHelperVariables();
            float magnitude = Mathf.Sqrt(_directionSqrMagnitude);
            // Fraction of the axis covered by one wall thickness; for example, length 20 and
            // thickness 2 give _minU 0.1 and _maxU 0.9.
            _minU = WallTransitionThickness / magnitude;
            _maxU = 1.0f - _minU;
        }

        public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
        {
            for (int index = 0; index < worldPositions.Length; ++index)
            {
                int outIndex = index + outputOffsetId;
                Vector3 worldPosition = worldPositions[index];
                float u = ((worldPosition.x - _startPoint.x) * _direction.x
                    + (worldPosition.y - _startPoint.y) * _direction.y
                    + (worldPosition.z - _startPoint.z) * _direction.z) / _directionSqrMagnitude;

                Vector3 cylinderAxisClosestPoint;
                float heightRatio = 0;
                float distanceFromAxis = 0;
                if (u < 0)
                {
                    if (u < _outerMinU)
                    {
                        distances[outIndex] = -2;
                        continue;
                    }

                    // Negative distance past the start along the axis, used for the flat end cap
                    // below.
                    distanceFromAxis = u * _directionMagnitude;
                    heightRatio = _heightRatioStartPoint;
                }
                else if (u > 1)
                {
                    if (u > _outerMaxU)
                    {
                        distances[outIndex] = -2;
                        continue;
                    }

                    distanceFromAxis = (u - 1) * -_directionMagnitude;
                    heightRatio = _heightRatioEndPoint;
                }
                else
                {
                    heightRatio = _heightRatioStartPoint + u * _heightRatioDelta;
                }

                // Interpolated with u outside 0..1 as well, so past the ends the half size keeps
                // changing at the same rate.
                float halfSize = _radiusStartPoint + u * _radiusDelta;
                float freeSpaceHalfSize = _freeSpaceRadiusStartPoint + u * _freeSpaceRadiusDelta;

                cylinderAxisClosestPoint = _startPoint + u * _direction;

                Vector3 distanceVector = worldPosition - cylinderAxisClosestPoint;
                // Box distance: the largest per-axis offset, with y scaled by the height ratio;
                // for example, offset (1, 4, 2) with ratio 0.5 gives 2.
                float distance = Mathf.Max(Mathf.Abs(distanceVector.x), Mathf.Abs(distanceVector.y) * heightRatio, Mathf.Abs(distanceVector.z));
                if (distanceFromAxis < 0)
                {
                    distances[outIndex] = Mathf.Min(0, -distance + halfSize) + distanceFromAxis;
                    continue;
                }
                if (distance > halfSize)
                {
                    distances[outIndex] = -distance + halfSize;
                    continue;
                }

                if (distance < freeSpaceHalfSize)
                {
                    distances[outIndex] = 0;
                    continue;
                }

                float distortionValue = (distance - freeSpaceHalfSize) / WallTransitionThickness;
                // Near the start the value is at least 1 - u / _minU, which is 1 at u = 0 and 0 at
                // _minU; for example, u = 0.05 with _minU 0.1 gives at least 0.5.
                if (u < _minU)
                {
                    distances[outIndex] = Mathf.Max(1.0f - u / _minU, distortionValue);
                }
                else if (u > _maxU)
                {
                    // Mirror ramp at the end, using 1 - u as the distance from the end.
                    distances[outIndex] = Mathf.Max(1.0f - (1.0f - u) / _minU, distortionValue);
                }
                else
                {
                    distances[outIndex] = distortionValue;
                }
            }
        }

        public override CaveShapeType GetShapeType()
        {
            return CaveShapeType.TruncatedPyramid;
        }

        public override void DoSerialize(BinarySerializer bs)
        {
            base.DoSerialize(bs);
            // Stored after the base fields; DoDeserialize reads them back in the same order.
            bs.Write(_minU);
            bs.Write(_maxU);
        }

        public override void DoDeserialize(BinaryDeserializer bd, int ylandSettingsVersion)
        {
            base.DoDeserialize(bd, ylandSettingsVersion);
            _minU = bd.ReadFloat();
            _maxU = bd.ReadFloat();
        }
    }
}
