/*
 * Cave room shaped as an ellipsoid: dividing positions by the axis ratios turns the surface into a
 * sphere of radius _baseRadius. DistanceToSurface collects squared scaled distances, marks points
 * beyond the behind-wall distance with -2, and passes each contiguous run of nearer points to the
 * private overload. That overload batches the floor and ceiling noise for the run, takes square
 * roots and adds the weighted noise. InitNoises and InitHelperVariables must have run before it is
 * called.
 */
using ylands.persistence;
using TerrainEngine;
using UnityEngine;
namespace ylands
{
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
				// The square root is taken only for points inside a run; the filter in the public
				// overload compares squared values.
				float distance = Mathf.Sqrt(sqDistances[i]);
				float floorNoise = Mathf.Abs(floorNoises[i] * _floorNoiseMultiplier);
				float ceilingNoise = Mathf.Abs(ceilingNoises[i] * _ceilingNoiseMultiplier);
				float floorNoiseWeight = 1f;
				float ceilingNoiseWeight = 1f;
				float heightAboveCenter = (worldPositions[i].y - _center.y) / _axisRatios.y;
				// Below the centre the ceiling noise weight drops to 0.5 at one base radius down;
				// above it the floor noise weight drops the same way, and the larger weighted
				// noise widens the distance.
				if (heightAboveCenter < 0f)
				{
					ceilingNoiseWeight = 1f + heightAboveCenter / _baseRadius / 2f;
				}
				else
				{
					floorNoiseWeight = 1f - heightAboveCenter / _baseRadius / 2f;
				}
				distance += Mathf.Max(floorNoise * floorNoiseWeight, ceilingNoise * ceilingNoiseWeight);
				int outIndex = i + outputOffsetId;
				// Negative outside the base radius, 0 in the open core, and across the wall band
				// mapped by FloorHeight and clamped to 0..1.
				if (distance > _baseRadius)
				{
					distances[outIndex] = 0f - distance + _baseRadius;
				}
				else if (distance < _freeSpaceRadius)
				{
					distances[outIndex] = 0f;
				}
				else
				{
					distances[outIndex] = Mathf.Clamp01((distance - _freeSpaceRadius) / FloorHeight);
				}
			}
		}

		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			// Scratch buffers from Allocator, released at the end; entries are written and read
			// only for indices inside runs.
			float[] sqDistances = Allocator.MallocArray<float>(worldPositions.Length);
			float[] floorNoises = Allocator.MallocArray<float>(worldPositions.Length);
			float[] ceilingNoises = Allocator.MallocArray<float>(worldPositions.Length);
			int startIndex = 0;
			bool inRun = false;
			for (int i = 0; i < worldPositions.Length; i++)
			{
				Vector3 scaledOffset = worldPositions[i] - _center;
				scaledOffset.x /= _axisRatios.x;
				scaledOffset.y /= _axisRatios.y;
				scaledOffset.z /= _axisRatios.z;
				float sqrMagnitude = scaledOffset.sqrMagnitude;
				// A far point closes the current run [startIndex, i), so each run's noise is
				// evaluated in one batch and never for -2 points.
				if (sqrMagnitude > _behindWallDistanceSq)
				{
					distances[i + outputOffsetId] = -2f;
					if (!inRun)
					{
						continue;
					}
					DistanceToSurface(worldPositions, distances, outputOffsetId, sqDistances, floorNoises, ceilingNoises, startIndex, i);
					inRun = false;
					continue;
				}
				if (!inRun)
				{
					startIndex = i;
				}
				inRun = true;
				sqDistances[i] = sqrMagnitude;
			}
			if (inRun)
			{
				DistanceToSurface(worldPositions, distances, outputOffsetId, sqDistances, floorNoises, ceilingNoises, startIndex, worldPositions.Length);
			}
			Allocator.FreeArray(sqDistances);
			Allocator.FreeArray(floorNoises);
			Allocator.FreeArray(ceilingNoises);
		}

		public override float PavementMembership(Vector3 worldPosition)
		{
			float jitter = PerlinSimplexNoise.noise(worldPosition.x, _center.y, worldPosition.z);
			if (_center.y - _baseRadius / 2f - jitter < worldPosition.y)
			{
				return 0f;
			}
			float floorNoise = (float)_floorNoise.GetValue(worldPosition.x, _center.y, worldPosition.z) * _floorNoiseMultiplier;
			if (floorNoise > 0.1f)
			{
				return 0f;
			}
			Vector3 scaledOffset = worldPosition - _center;
			scaledOffset.x /= _axisRatios.x;
			scaledOffset.y /= _axisRatios.y;
			scaledOffset.z /= _axisRatios.z;
			float radiusX = _axisRatios.x * _baseRadius;
			float radiusY = _axisRatios.y * _baseRadius;
			float radiusZ = _axisRatios.z * _baseRadius;
			float offsetX = worldPosition.x - _center.x;
			float offsetY = worldPosition.y - _center.y;
			float offsetZ = worldPosition.z - _center.z;
			// Squared floor height from the ellipsoid equation at this horizontal offset: radii
			// 10, 5, 10 with offset x 6, z 0 give (1 - 0.36) * 25 = 16, so the floor is 4 below
			// the centre. A negative value means the point is outside the footprint.
			float floorYSq = (1f - offsetX * offsetX / (radiusX * radiusX) - offsetZ * offsetZ / (radiusZ * radiusZ)) * (radiusY * radiusY);
			if (floorYSq < 0f)
			{
				return 0f;
			}
			float floorY = 0f - Mathf.Sqrt(floorYSq);
			float heightAboveFloor = offsetY - floorY;
			if (heightAboveFloor > WallTransitionThickness * 2.5f)
			{
				return 0f;
			}
			if (heightAboveFloor < 0f)
			{
				return 1f;
			}
			// Continuing the example, a point 3 below the centre is 1 above the floor, and with
			// wall thickness 1 that gives 1 - 1 / 2.5 = 0.6. At or below the floor the result is
			// 1, and at 2.5 thicknesses above it, 0.
			return 1f - heightAboveFloor / WallTransitionThickness / 2.5f;
		}

		public override Vector3 GetRandomAnimalSpawnPoint(FastRandom random)
		{
			Vector3 center = _center;
			// A disk of radius half the base radius around the centre, stretched by the x and z
			// ratios; the height stays at the centre.
			Vector2 diskPoint = _baseRadius / 2f * random.randomFullCircle();
			center.x += diskPoint.x * _axisRatios.x;
			center.z += diskPoint.y * _axisRatios.z;
			return center;
		}

		public CaveJoint GenerateRandomJoint(FastRandom random, CaveBlueprintShape ownerBlueprint)
		{
			// A point on the inner edge of the wall band in a random direction; its normalized
			// offset becomes the joint direction.
			Vector3 offset = random.OnUnitSphere() * (_baseRadius - WallTransitionThickness);
			offset.x *= _axisRatios.x;
			offset.y *= _axisRatios.y;
			offset.z *= _axisRatios.z;
			return new CaveJoint(offset + _center, offset.normalized, ownerBlueprint, null);
		}

		public bool ContainsPoint(Vector3 point)
		{
			Vector3 scaledOffset = _center - point;
			scaledOffset.x /= _axisRatios.x;
			scaledOffset.y /= _axisRatios.y;
			scaledOffset.z /= _axisRatios.z;
			// Divides by the ratios as DistanceToSurface does, so the two agree.
			return scaledOffset.sqrMagnitude < _baseRadius * _baseRadius;
		}
	}
}
