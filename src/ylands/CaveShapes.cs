/*
 * Defines an axis-aligned box room and two segment-shaped tubes, each turning a batch of world
 * positions into surface values written at distances[i + outputOffsetId]. All three use one scale:
 * 0 in the free interior, rising toward 1 through the wall band, negative outside, and -2 behind
 * the outer wall. CaveAABB adds floor and ceiling noise and also supplies pavement weights, spawn
 * points, joints and a containment test. CaveBlock and CaveCylinder differ only in how they
 * measure distance from the axis.
 */
using System;
using UnityEngine;
using ylands.persistence;
namespace ylands
{
	public class CaveAABB : CaveEllipsoidBase, ICaveRoom
	{
		public CaveAABB()
		{ }

		public CaveAABB(Vector3 center, Vector3 radiuses, float wallTransitionThickness) : base(center, radiuses, wallTransitionThickness)
		{
		}

		public override CaveShapeType GetShapeType()
		{
			return CaveShapeType.AABB;
		}

		/// <summary>
		/// Samples both noises only over [startIndex, endIndex), a run of points the caller found
		/// near the box, then maps each pure box distance onto the shared surface scale.
		/// </summary>
		private void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId, float[] pureDistances, float[] floorNoises, float[] ceilingNoises, int startIndex, int endIndex)
		{
			_floorNoise.GetValue(worldPositions, floorNoises, startIndex, endIndex);
			_ceilingNoise.GetValue(worldPositions, ceilingNoises, startIndex, endIndex);

			for (int i = startIndex; i < endIndex; i++)
			{
				float distance = pureDistances[i];
				float floorNoise = Mathf.Abs(floorNoises[i] * _floorNoiseMultiplier);
				float ceilingNoise = Mathf.Abs(ceilingNoises[i] * _ceilingNoiseMultiplier);

				float floorSign = 1f;
				float ceilingSign = 1f;

				// calculate if the floor is closer to the voxel than the ceiling and we should apply noise there instead
				float yScaled = (worldPositions[i].y - _center.y) / _axisRatios.y;
				// 1 means floor
				if (yScaled < 0f)
				{
					// Below the center the ceiling noise fades; for example, _baseRadius 4 and
					// yScaled -4 give ceilingSign 0.5 while floorSign stays 1. Above the center
					// the floor noise fades in the same way.
					ceilingSign = 1f + yScaled / _baseRadius / 2f;
				} else
				{
					floorSign = 1f - yScaled / _baseRadius / 2f;
				}

				// Only the stronger weighted noise is added, which pushes the point outward and
				// roughens whichever of floor or ceiling is nearer.
				distance += Mathf.Max(floorNoise * floorSign, ceilingNoise * ceilingSign);

				int outputIndex = i + outputOffsetId;
				// Beyond _baseRadius the result is the negative overshoot, inside _freeSpaceRadius
				// it is 0, and between them it is a ramp over FloorHeight clamped to 0 to 1.
				if (distance > _baseRadius)
				{
					distances[outputIndex] = -distance + _baseRadius;
				} else if (distance < _freeSpaceRadius)
				{
					distances[outputIndex] = 0f;
				} else
				{
					distances[outputIndex] = Mathf.Clamp01((distance - _freeSpaceRadius) / FloorHeight);
				}
			}
		}

		/// <summary>
		/// Uses an axis-scaled Chebyshev distance (the largest absolute component), which gives a
		/// box. Each contiguous run of nearby points goes to the overload, so noise is sampled only
		/// there. For example, if points 0 to 2 are near, point 3 is far and points 4 to 5 are
		/// near, point 3 gets -2 and the runs [0,3) and [4,6) are evaluated.
		/// </summary>
		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			var pureDistances = Allocator.MallocArray<float>(worldPositions.Length);
			var floorNoises = Allocator.MallocArray<float>(worldPositions.Length);
			var ceilingNoises = Allocator.MallocArray<float>(worldPositions.Length);
			int noiseStartIndex = 0;

			bool anyValidWorldPosition = false;

			Vector3 worldPosition;
			for (int i = 0; i < worldPositions.Length; i++)
			{
				worldPosition = worldPositions[i];
				var deformed = (worldPosition - _center);
				deformed.x /= _axisRatios.x;
				deformed.y /= _axisRatios.y;
				deformed.z /= _axisRatios.z;
				float distance = Mathf.Max(
					Mathf.Abs(deformed.x),
					Mathf.Abs(deformed.y),
					Mathf.Abs(deformed.z)
				);
				if (distance > _behindWallDistance)
				{
					distances[i + outputOffsetId] = -2f;
					if (anyValidWorldPosition) // Flush the previous range
					{
						DistanceToSurface(worldPositions, distances, outputOffsetId, pureDistances, floorNoises, ceilingNoises, noiseStartIndex, i);
						anyValidWorldPosition = false;
					}
					continue;
				}

				if (!anyValidWorldPosition)
				{
					noiseStartIndex = i;
				}

				anyValidWorldPosition = true;
				pureDistances[i] = distance;
			}

			if (anyValidWorldPosition)
			{
				DistanceToSurface(worldPositions, distances, outputOffsetId, pureDistances, floorNoises, ceilingNoises, noiseStartIndex, worldPositions.Length);
			}

			Allocator.FreeArray(pureDistances); Allocator.FreeArray(floorNoises); Allocator.FreeArray(ceilingNoises);
		}

		/// <summary>
		/// Checks run in order: a point above the noisy floor line, a point where the floor noise
		/// exceeds 0.1, or a point more than 2.5 wall thicknesses above the center gets 0;
		/// otherwise a point below the center gets 1.
		/// </summary>
		public override float PavementMembership(Vector3 worldPosition)
		{
			float heightNoiseMagnitude = TerrainEngine.PerlinSimplexNoise.noise(worldPosition.x, _center.y, worldPosition.z);
			if (_center.y - _baseRadius / 2f - heightNoiseMagnitude < worldPosition.y)
			{
				return 0f;
			}
			float temp = (float)_floorNoise.GetValue(worldPosition.x, _center.y, worldPosition.z) * _floorNoiseMultiplier;
			if (temp > 0.1f)
			{
				return 0f;
			}
			Vector3 deformedDistanceBelowCenter = (worldPosition - _center);
			deformedDistanceBelowCenter.y /= _axisRatios.y;
			float yDistance = deformedDistanceBelowCenter.y;
			if (yDistance > WallTransitionThickness * 2.5f)
			{
				return 0f;
			}
			if (yDistance < 0f)
			{
				return 1f;
			}
			// Falls linearly from 1 at center height to 0 at 2.5 wall thicknesses above it.
			return 1f - yDistance / WallTransitionThickness / 2.5f;
		}

		public override Vector3 GetRandomAnimalSpawnPoint(FastRandom random)
		{
			Vector3 offset = _center;
			// x and z land within half a base radius of the center, scaled by the axis ratios,
			// while y stays at the center's height.
			offset.x += (random.Range(0f, _baseRadius) - _baseRadius / 2f) * _axisRatios.x;
			offset.z += (random.Range(0f, _baseRadius) - _baseRadius / 2f) * _axisRatios.z;
			return offset;
		}

		public CaveJoint GenerateRandomJoint(FastRandom random, CaveBlueprintShape ownerBlueprint)
		{
			// The joint sits one wall thickness inside _baseRadius before the axis stretch, and
			// the normalized stretched offset becomes its direction.
			Vector3 offset = random.OnUnitSphere() * (_baseRadius - WallTransitionThickness);
			offset.x *= _axisRatios.x;
			offset.y *= _axisRatios.y;
			offset.z *= _axisRatios.z;

			var joint = new CaveJoint(offset + _center, offset.normalized, ownerBlueprint, null);

			return joint;
		}

		/// <summary>
		/// Uses the same box metric without noise or wall band, with a strict bound. With the
		/// center at the origin, ratios (2,1,1) and radius 4, point (6,0,0) scales to 3 and is
		/// inside, while (8,0,0) scales to 4 and is not.
		/// </summary>
		public bool ContainsPoint(Vector3 point)
		{
			Vector3 offset = _center - point;
			offset.x /= _axisRatios.x;
			offset.y /= _axisRatios.y;
			offset.z /= _axisRatios.z;
			float distance = Mathf.Max(
				Mathf.Abs(offset.x),
				Mathf.Abs(offset.y),
				Mathf.Abs(offset.z)
			);
			return distance < _baseRadius;
		}

	}

	/// <summary>
	/// A tube along the start-to-end segment with a square cross-section: the offset from the axis
	/// is measured as its largest component, with y scaled by _heightRatio.
	/// </summary>
	public class CaveBlock : CaveCylinderBase
	{
		private float _minU;
		private float _maxU;

		public CaveBlock()
		{ }

		public CaveBlock(Vector3 startPoint, Vector3 endPoint, float halfSize, float wallTransitionThickness) : base(startPoint, endPoint, halfSize, wallTransitionThickness)
		{
		}

		public override void InitHelperVariables()
		{
			base.InitHelperVariables();

			// With thickness 1 and length 10, _minU is 0.1 and _maxU is 0.9; points with u outside
			// that span also get an end-cap ramp.
			_minU = WallTransitionThickness / _directionMagnitude;
			_maxU = 1f - _minU;
		}

		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			Vector3 worldPosition;
			int distanceIndex;
			for (int i = 0; i < worldPositions.Length; i++)
			{
				distanceIndex = i + outputOffsetId;
				worldPosition = worldPositions[i];
				// u projects the point onto the segment: 0 at _startPoint, 1 at the end, and
				// outside 0 to 1 beyond either end.
				float u = ((worldPosition.x - _startPoint.x) * _direction.x
						  + (worldPosition.y - _startPoint.y) * _direction.y
						  + (worldPosition.z - _startPoint.z) * _direction.z) / _directionSqrMagnitude;
				// We just find the closest line point
				Vector3 closestLinePoint;
				float pureDistanceAddition = 0f;
				if (u < 0f)
				{
					if (u < _outerMinU)
					{
						distances[distanceIndex] = -2f; // We are behind the outer wall of the cilinder
						continue;
					}
					// Beyond an end this holds the negative axial overshoot; for example, u -0.2
					// on a length-10 segment gives -2.
					pureDistanceAddition = u * _directionMagnitude;
				} else if (u > 1f)
				{
					if (u > _outerMaxU)
					{
						distances[distanceIndex] = -2f; // We are behind the outer wall of the cilinder
						continue;
					}
					pureDistanceAddition = (u - 1f) * -_directionMagnitude;
				}
				closestLinePoint = _startPoint + u * _direction;

				var deviator = worldPosition - closestLinePoint;
				float distanceToLine = Mathf.Max(
					Mathf.Abs(deviator.x),
					Mathf.Abs(deviator.y) * _heightRatio,
					Mathf.Abs(deviator.z)
				);

				if (pureDistanceAddition < 0f)
				{
					// Beyond the ends the result is always negative: the radial excess (0 inside
					// the radius) plus the axial overshoot.
					distances[distanceIndex] = Mathf.Min(0f, -distanceToLine + _radius) + pureDistanceAddition;
					continue;
				}
				if (distanceToLine > _radius)
				{
					distances[distanceIndex] = -distanceToLine + _radius;
					continue;
				}
				if (distanceToLine < _freeSpaceRadius)
				{
					distances[distanceIndex] = 0f;
					continue;
				}
				float refinedDistance = (distanceToLine - _freeSpaceRadius) / WallTransitionThickness;
				if (u < _minU)
				{
					// The end-cap ramp 1 - u/_minU runs from 1 at u 0 down to 0 at _minU and wins
					// when larger; for example, _minU 0.1 and u 0.05 give 0.5.
					distances[distanceIndex] = Mathf.Max(1f - u / _minU, refinedDistance);
				}
				else
				if (u > _maxU)
				{
					distances[distanceIndex] = Mathf.Max(1f - (1f - u) / _minU, refinedDistance);
				} else
				{
					distances[distanceIndex] = refinedDistance;
				}
			}
		}

		public override CaveShapeType GetShapeType()
		{
			return CaveShapeType.Block;
		}

		public override void DoSerialize(BinarySerializer bs)
		{
			base.DoSerialize(bs);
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

	/// <summary>
	/// The same segment tube as CaveBlock, but round in cross-section, and it sets its own outer
	/// end bounds.
	/// </summary>
	public class CaveCylinder : CaveCylinderBase
	{
		private float _minU;
		private float _maxU;

		public CaveCylinder()
		{ }

		public CaveCylinder(Vector3 startPoint, Vector3 endPoint, float radius, float wallTransitionThickness) : base(startPoint, endPoint, radius, wallTransitionThickness)
		{
		}

		public override void InitHelperVariables()
		{
			base.InitHelperVariables();

			float directionMagnitude = Mathf.Sqrt(_directionSqrMagnitude);
			_minU = WallTransitionThickness / directionMagnitude;
			_maxU = 1f - _minU;
			// On a length-10 segment these give _outerMinU -5 and _outerMaxU 6; beyond them,
			// DistanceToSurface writes -2.
			_outerMinU = -directionMagnitude / 2f;
			_outerMaxU = -_outerMinU + 1f;
		}

		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			Vector3 worldPosition;
			int distanceIndex;
			for (int i = 0; i < worldPositions.Length; i++)
			{
				distanceIndex = i + outputOffsetId;
				worldPosition = worldPositions[i];
				float u = ((worldPosition.x - _startPoint.x) * _direction.x
						  + (worldPosition.y - _startPoint.y) * _direction.y
						  + (worldPosition.z - _startPoint.z) * _direction.z) / _directionSqrMagnitude;
				// We just find the closest line point
				Vector3 closestLinePoint;
				float pureDistanceAddition = 0f;
				if (u < 0f)
				{
					if (u < _outerMinU)
					{
						distances[distanceIndex] = -2f; // We are behind the outer wall of the cilinder
						continue;
					}
					pureDistanceAddition = u * _directionMagnitude;
				} else if (u > 1f)
				{
					if (u > _outerMaxU)
					{
						distances[distanceIndex] = -2f; // We are behind the outer wall of the cilinder
						continue;
					}
					pureDistanceAddition = (u - 1f) * -_directionMagnitude;
				}
				closestLinePoint = _startPoint + u * _direction;

				// Measures the offset from the axis with VectorUtil.DeformedDistance and
				// _heightRatio, instead of CaveBlock's per-component maximum.
				float distanceToLine = VectorUtil.DeformedDistance(closestLinePoint, worldPosition, _heightRatio);

				if (pureDistanceAddition < 0f)
				{
					distances[distanceIndex] = Mathf.Min(0f, -distanceToLine + _radius) + pureDistanceAddition;
					continue;
				}
				if (distanceToLine > _radius)
				{
					distances[distanceIndex] = -distanceToLine + _radius;
					continue;
				}
				if (distanceToLine < _freeSpaceRadius)
				{
					distances[distanceIndex] = 0f;
					continue;
				}
				float refinedDistance = (distanceToLine - _freeSpaceRadius) / WallTransitionThickness;
				if (u < _minU)
				{
					distances[distanceIndex] = Mathf.Max(1f - u / _minU, refinedDistance);
				}
				else
				if (u > _maxU)
				{
					distances[distanceIndex] = Mathf.Max(1f - (1f - u) / _minU, refinedDistance);
				} else
				{
					distances[distanceIndex] = refinedDistance;
				}
			}
		}

		public override CaveShapeType GetShapeType()
		{
			return CaveShapeType.Cylinder;
		}

		/// <summary>
		/// _minU and _maxU follow the base fields, and DoDeserialize reads them back in the same
		/// order.
		/// </summary>
		public override void DoSerialize(BinarySerializer bs)
		{
			base.DoSerialize(bs);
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
