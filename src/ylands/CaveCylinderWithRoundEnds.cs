using ylands.persistence;
using UnityEngine;
namespace ylands
{
	/// <summary>
	/// Passage capped by half-spheres: points beyond the ends measure distance to the nearest end
	/// point instead of the axis.
	/// </summary>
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
			// Widens the near range by the radius so the rounded caps are not cut off. Length 10,
			// radius 3 gives -0.5 and 1.5.
			_outerMinU = -(2f + _radius) / _directionMagnitude;
			_outerMaxU = 0f - _outerMinU + 1f;
		}

		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			for (int i = 0; i < worldPositions.Length; i++)
			{
				int num = i + outputOffsetId;
				Vector3 vector = worldPositions[i];
				// Axis parameter of the point: 0 at _startPoint, 1 at _endPoint.
				float num2 = ((vector.x - _startPoint.x) * _direction.x + (vector.y - _startPoint.y) * _direction.y + (vector.z - _startPoint.z) * _direction.z) / _directionSqrMagnitude;
				Vector3 point;
				if (num2 < 0f)
				{
					if (num2 < _outerMinU)
					{
						// -2 marks a point far outside, skipped without computing distance.
						distances[num] = -2f;
						continue;
					}
					point = _startPoint;
				}
				else if (num2 > 1f)
				{
					if (num2 > _outerMaxU)
					{
						distances[num] = -2f;
						continue;
					}
					point = _endPoint;
				}
				else
				{
					point = _startPoint + num2 * _direction;
				}
				// Output: negative outside the wall (minus the distance beyond it), 0 in free
				// space, and 0..1 across the wall transition band.
				float num3 = VectorUtil.DeformedDistance(point, vector, _heightRatio);
				if (num3 > _radius)
				{
					distances[num] = 0f - num3 + _radius;
				}
				else if (num3 < _freeSpaceRadius)
				{
					distances[num] = 0f;
				}
				else
				{
					distances[num] = (num3 - _freeSpaceRadius) / WallTransitionThickness;
				}
			}
		}

		public override CaveShapeType GetShapeType()
		{
			return CaveShapeType.CylinderWithRoundEnds;
		}
	}
}
