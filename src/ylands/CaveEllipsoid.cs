using ylands.persistence;
using TerrainEngine;
using UnityEngine;
namespace ylands
{
	/// <summary>
	/// Ellipsoid room: distances are Euclidean in space divided by the axis ratios, so the y radius
	/// is _baseRadius.
	/// </summary>
	public class CaveEllipsoid : CaveEllipsoidBase, ICaveRoom
	{
		public CaveEllipsoid()
		{
		}

		public CaveEllipsoid(Vector3 center, Vector3 radiuses, float wallTransitionThickness)
			: base(center, radiuses, wallTransitionThickness)
		{
		}

		public override CaveShapeType GetShapeType()
		{
			return CaveShapeType.Ellipsoid;
		}

		private void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId, float[] sqDistances, float[] floorNoises, float[] ceilingNoises, int startIndex, int endIndex)
		{
			_floorNoise.GetValue(worldPositions, floorNoises, startIndex, endIndex);
			_ceilingNoise.GetValue(worldPositions, ceilingNoises, startIndex, endIndex);
			for (int i = startIndex; i < endIndex; i++)
			{
				// Squared distances were stored by the caller, so the square root is taken only
				// for points near the room.
				float num = Mathf.Sqrt(sqDistances[i]);
				float num2 = Mathf.Abs(floorNoises[i] * _floorNoiseMultiplier);
				float num3 = Mathf.Abs(ceilingNoises[i] * _ceilingNoiseMultiplier);
				float num4 = 1f;
				float num5 = 1f;
				float num6 = (worldPositions[i].y - _center.y) / _axisRatios.y;
				if (num6 < 0f)
				{
					num5 = 1f + num6 / _baseRadius / 2f;
				}
				else
				{
					num4 = 1f - num6 / _baseRadius / 2f;
				}
				num += Mathf.Max(num2 * num4, num3 * num5);
				int num7 = i + outputOffsetId;
				if (num > _baseRadius)
				{
					distances[num7] = 0f - num + _baseRadius;
				}
				else if (num < _freeSpaceRadius)
				{
					distances[num7] = 0f;
				}
				else
				{
					distances[num7] = Mathf.Clamp01((num - _freeSpaceRadius) / FloorHeight);
				}
			}
		}

		/// <summary>
		/// Points beyond base radius plus 2 get -2 and split the batch into runs that sample noise
		/// separately.
		/// </summary>
		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			float[] array = Allocator.MallocArray<float>(worldPositions.Length);
			float[] array2 = Allocator.MallocArray<float>(worldPositions.Length);
			float[] array3 = Allocator.MallocArray<float>(worldPositions.Length);
			int startIndex = 0;
			bool flag = false;
			for (int i = 0; i < worldPositions.Length; i++)
			{
				Vector3 vector = worldPositions[i];
				Vector3 vector2 = vector - _center;
				vector2.x /= _axisRatios.x;
				vector2.y /= _axisRatios.y;
				vector2.z /= _axisRatios.z;
				float sqrMagnitude = vector2.sqrMagnitude;
				if (sqrMagnitude > _behindWallDistanceSq)
				{
					distances[i + outputOffsetId] = -2f;
					if (!flag)
					{
						continue;
					}
					DistanceToSurface(worldPositions, distances, outputOffsetId, array, array2, array3, startIndex, i);
					flag = false;
					continue;
				}
				if (!flag)
				{
					startIndex = i;
				}
				flag = true;
				array[i] = sqrMagnitude;
			}
			if (flag)
			{
				DistanceToSurface(worldPositions, distances, outputOffsetId, array, array2, array3, startIndex, worldPositions.Length);
			}
			Allocator.FreeArray(array);
			Allocator.FreeArray(array2);
			Allocator.FreeArray(array3);
		}

		public override float PavementMembership(Vector3 worldPosition)
		{
			float num = PerlinSimplexNoise.noise(worldPosition.x, _center.y, worldPosition.z);
			if (_center.y - _baseRadius / 2f - num < worldPosition.y)
			{
				return 0f;
			}
			float num2 = (float)_floorNoise.GetValue(worldPosition.x, _center.y, worldPosition.z) * _floorNoiseMultiplier;
			if (num2 > 0.1f)
			{
				return 0f;
			}
			Vector3 vector = worldPosition - _center;
			vector.x /= _axisRatios.x;
			vector.y /= _axisRatios.y;
			vector.z /= _axisRatios.z;
			float num3 = _axisRatios.x * _baseRadius;
			float num4 = _axisRatios.y * _baseRadius;
			float num5 = _axisRatios.z * _baseRadius;
			float num6 = worldPosition.x - _center.x;
			float num7 = worldPosition.y - _center.y;
			float num8 = worldPosition.z - _center.z;
			// Solves the ellipsoid equation for the floor height at this x,z; negative means the
			// column misses the room entirely.
			float num9 = (1f - num6 * num6 / (num3 * num3) - num8 * num8 / (num5 * num5)) * (num4 * num4);
			if (num9 < 0f)
			{
				return 0f;
			}
			float num10 = 0f - Mathf.Sqrt(num9);
			float num11 = num7 - num10;
			// Membership is 1 under the floor surface and fades to 0 over 2.5 wall thicknesses
			// above it.
			if (num11 > WallTransitionThickness * 2.5f)
			{
				return 0f;
			}
			if (num11 < 0f)
			{
				return 1f;
			}
			return 1f - num11 / WallTransitionThickness / 2.5f;
		}

		public override Vector3 GetRandomAnimalSpawnPoint(FastRandom random)
		{
			Vector3 center = _center;
			// Point in a disk of half the base radius, stretched by the x and z ratios, at centre
			// height.
			Vector2 vector = _baseRadius / 2f * random.randomFullCircle();
			center.x += vector.x * _axisRatios.x;
			center.z += vector.y * _axisRatios.z;
			return center;
		}

		public CaveJoint GenerateRandomJoint(FastRandom random, CaveBlueprintShape ownerBlueprint)
		{
			Vector3 vector = random.OnUnitSphere() * (_baseRadius - WallTransitionThickness);
			vector.x *= _axisRatios.x;
			vector.y *= _axisRatios.y;
			vector.z *= _axisRatios.z;
			CaveJoint result = new CaveJoint(vector + _center, vector.normalized, ownerBlueprint, null);
			return result;
		}

		public bool ContainsPoint(Vector3 point)
		{
			Vector3 vector = _center - point;
			vector.x /= _axisRatios.x;
			vector.y /= _axisRatios.y;
			vector.z /= _axisRatios.z;
			// Divides by the ratios as DistanceToSurface does, so the two agree.
			return vector.sqrMagnitude < _baseRadius * _baseRadius;
		}
	}
}
