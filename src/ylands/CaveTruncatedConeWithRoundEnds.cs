/*
 * Cave passage like the truncated cone, but each end is closed by a rounded cap instead of a flat
 * cut. Within the axis segment, the radius, free space radius and height ratio are interpolated
 * along u. Beyond either end, the distance is measured from that endpoint itself, using the
 * endpoint's values. The field matches the cone's: 0 in free space, 0..1 across the wall band,
 * negative outside, and -2 past the widened u bounds.
 */
using UnityEngine;

namespace ylands
{
    public class CaveTruncatedConeWithRoundEnds : CaveTruncatedConeBase
    {
        public CaveTruncatedConeWithRoundEnds()
        {
        }

        public CaveTruncatedConeWithRoundEnds(Vector3 startPoint, Vector3 endPoint, float radiusStartPoint, float radiusEndPoint,
            float wallTransitionThickness)
            : base(startPoint, endPoint, radiusStartPoint, radiusEndPoint, wallTransitionThickness)
        {
        }

        public override void InitHelperVariables()
        {
            base.InitHelperVariables();
            // The u bounds reach 2 units plus the end radius past each end, so the whole cap is
            // evaluated; for example, a 10 unit axis with start radius 3 gives -0.5, which is 5
            // units before the start.
            _outerMinU = -(2 + _radiusStartPoint) / _directionMagnitude;
            _outerMaxU = (2 + _radiusEndPoint) / _directionMagnitude + 1;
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
                float radius = 0;
                float ySquishRatio = 0;
                float freeSpaceRadius = 0;
                if (u < 0)
                {
                    if (u < _outerMinU)
                    {
                        distances[outIndex] = -2;
                        continue;
                    }

                    // Measuring from the endpoint itself gives a rounded cap around it, shaped by
                    // the endpoint's height ratio through DeformedDistance.
                    cylinderAxisClosestPoint = _startPoint;
                    freeSpaceRadius = _freeSpaceRadiusStartPoint;
                    radius = _radiusStartPoint;
                    ySquishRatio = _heightRatioStartPoint;
                }
                else if (u > 1)
                {
                    if (u > _outerMaxU)
                    {
                        distances[outIndex] = -2;
                        continue;
                    }

                    cylinderAxisClosestPoint = _endPoint;
                    freeSpaceRadius = _freeSpaceRadiusEndPoint;
                    radius = _radiusEndPoint;
                    ySquishRatio = _heightRatioEndPoint;
                }
                else
                {
                    radius = _radiusStartPoint + u * _radiusDelta;
                    freeSpaceRadius = _freeSpaceRadiusStartPoint + u * _freeSpaceRadiusDelta;
                    cylinderAxisClosestPoint = _startPoint + u * _direction;
                    ySquishRatio = _heightRatioStartPoint + u * _heightRatioDelta;
                }

                float distance = VectorUtil.DeformedDistance(cylinderAxisClosestPoint, worldPosition, ySquishRatio);
                // Outside the surface the value is the negative gap to it; inside, free space gets
                // 0 and the wall band maps linearly to 0..1.
                if (distance > radius)
                {
                    distances[outIndex] = -distance + radius;
                    continue;
                }

                if (distance < freeSpaceRadius)
                {
                    distances[outIndex] = 0;
                    continue;
                }

                distances[outIndex] = (distance - freeSpaceRadius) / WallTransitionThickness;
            }
        }

        public override CaveShapeType GetShapeType()
        {
            return CaveShapeType.TruncatedConeWithRoundEnds;
        }
    }
}
