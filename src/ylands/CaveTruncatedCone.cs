/*
 * Cave passage shaped as a cone frustum around the segment from the start point to the end point,
 * with a cross-section shaped vertically by a height ratio. DistanceToSurface projects each sample
 * onto the axis and interpolates the radius and height ratio along it. It then writes one field
 * value per sample into the output array at an offset: 0 in free space, rising to 1 across the
 * wall band, and negative outside. Past the ends the passage is cut off flat, and samples beyond
 * the widened u bounds get -2 directly.
 */
using UnityEngine;

namespace ylands
{
    public class CaveTruncatedCone : CaveTruncatedConeBase
    {
        public CaveTruncatedCone()
        {
        }

        public CaveTruncatedCone(Vector3 startPoint, Vector3 endPoint, float radiusStartPoint, float radiusEndPoint,
            float wallTransitionThickness)
            : base(startPoint, endPoint, radiusStartPoint, radiusEndPoint, wallTransitionThickness)
        {
        }

        public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
        {
            for (int index = 0; index < worldPositions.Length; ++index)
            {
                int outIndex = index + outputOffsetId;
                Vector3 worldPosition = worldPositions[index];
                // u is the projection parameter along the axis: 0 at the start point, 1 at the end
                // point, and outside 0..1 beyond them.
                float u = ((worldPosition.x - _startPoint.x) * _direction.x
                    + (worldPosition.y - _startPoint.y) * _direction.y
                    + (worldPosition.z - _startPoint.z) * _direction.z) / _directionSqrMagnitude;

                Vector3 cylinderAxisClosestPoint;
                float radius = 0;
                float ySquishRatio = 0;
                float freeSpaceRadius = 0;
                float distanceFromAxis = 0;
                if (u < 0)
                {
                    if (u < _outerMinU)
                    {
                        distances[outIndex] = -2;
                        continue;
                    }

                    // Beyond either end, distanceFromAxis is the negative distance past that end
                    // along the axis; for example, u = -0.1 on a 10 unit axis gives -1.
                    distanceFromAxis = u * _directionMagnitude;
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

                    distanceFromAxis = (u - 1) * -_directionMagnitude;
                    radius = _radiusEndPoint;
                    ySquishRatio = _heightRatioEndPoint;
                }
                else
                {
                    radius = _radiusStartPoint + u * _radiusDelta;
                    ySquishRatio = _heightRatioStartPoint + u * _heightRatioDelta;
                }
                // Beyond the ends this point lies on the extended axis line, so the measured
                // distance stays perpendicular to the axis.
                cylinderAxisClosestPoint = _startPoint + u * _direction;

                float distance = VectorUtil.DeformedDistance(cylinderAxisClosestPoint, worldPosition, ySquishRatio);
                if (distanceFromAxis < 0)
                {
                    // End cap: a sample within the radius gets just the negative distance past the
                    // end, so the field falls off flat across the cap.
                    distances[outIndex] = Mathf.Min(0, -distance + radius) + distanceFromAxis;
                    continue;
                }
                if (distance > radius)
                {
                    distances[outIndex] = -distance + radius;
                    continue;
                }
                
                freeSpaceRadius = _freeSpaceRadiusStartPoint + u * _freeSpaceRadiusDelta;

                if (distance < freeSpaceRadius)
                {
                    distances[outIndex] = 0;
                    continue;
                }

                // Wall band: the free space radius is the radius minus WallTransitionThickness, so
                // radius 5, thickness 2 and distance 4 give (4 - 3) / 2 = 0.5.
                distances[outIndex] = (distance - freeSpaceRadius) / WallTransitionThickness;
            }
        }

        public override CaveShapeType GetShapeType()
        {
            return CaveShapeType.TruncatedCone;
        }
    }
}
