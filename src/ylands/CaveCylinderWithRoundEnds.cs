/*
 * Cylinder passage with rounded caps: the nearest axis point is clamped to the start or end, so
 * points past an end measure their distance to that endpoint, which gives half-sphere ends.
 * DistanceToSurface writes one value per position into distances starting at outputOffsetId, using
 * the cached fields from InitHelperVariables.
 */
using ylands.persistence;
using UnityEngine;
namespace ylands
{
	public class CaveCylinderWithRoundEnds : CaveCylinderBase
	{
		public CaveCylinderWithRoundEnds()
		{
		}

		public CaveCylinderWithRoundEnds(Vector3 startPoint, Vector3 endPoint, float radius, float wallTransitionThickness)
			: base(startPoint, endPoint, radius, wallTransitionThickness)
		{
		}

		public override void InitHelperVariables()
		{
			base.InitHelperVariables();
			// Widens the u band by the radius so the caps fit: radius 3 and length 10 give -0.5
			// and 1.5.
			_outerMinU = -(2f + _radius) / _directionMagnitude;
			_outerMaxU = 0f - _outerMinU + 1f;
		}

		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			for (int i = 0; i < worldPositions.Length; i++)
			{
				int outIndex = i + outputOffsetId;
				Vector3 worldPosition = worldPositions[i];
				// Full 3D projection onto the axis, in units of the axis length.
				float u = ((worldPosition.x - _startPoint.x) * _direction.x + (worldPosition.y - _startPoint.y) * _direction.y + (worldPosition.z - _startPoint.z) * _direction.z) / _directionSqrMagnitude;
				Vector3 point;
				if (u < 0f)
				{
					if (u < _outerMinU)
					{
						// -2 marks points far outside the shape without computing a distance.
						distances[outIndex] = -2f;
						continue;
					}
					point = _startPoint;
				}
				else if (u > 1f)
				{
					if (u > _outerMaxU)
					{
						distances[outIndex] = -2f;
						continue;
					}
					point = _endPoint;
				}
				else
				{
					point = _startPoint + u * _direction;
				}
				float distance = VectorUtil.DeformedDistance(point, worldPosition, _heightRatio);
				if (distance > _radius)
				{
					// Outside the radius the value is negative, minus the distance past the wall;
					// for example, radius 5 and distance 6 give -1. Inside the free-space radius
					// it is 0, and across the wall band it rises linearly, so with wall thickness
					// 1 a distance of 4.5 gives 0.5.
					distances[outIndex] = 0f - distance + _radius;
				}
				else if (distance < _freeSpaceRadius)
				{
					distances[outIndex] = 0f;
				}
				else
				{
					distances[outIndex] = (distance - _freeSpaceRadius) / WallTransitionThickness;
				}
			}
		}

		public override CaveShapeType GetShapeType()
		{
			return CaveShapeType.CylinderWithRoundEnds;
		}
	}
}
