using System;
using ylands.persistence;
using TerrainEngine;
using UnityEngine;
namespace ylands
{
	/// <summary>
	/// Room whose shape is an octahedron: uses the L1 (sum of absolute values) norm in
	/// axis-ratio-scaled space where the ellipsoid uses the Euclidean one.
	/// </summary>
	public class CaveDiamond : CaveEllipsoidBase, ICaveRoom
	{
		public CaveDiamond()
		{
		}

		public CaveDiamond(Vector3 center, Vector3 radiuses, float wallTransitionThickness)
			: base(center, radiuses, wallTransitionThickness)
		{
		}

		public override CaveShapeType GetShapeType()
		{
			return CaveShapeType.Diamond;
		}

		/// <summary>
		/// Handles one contiguous run [startIndex, endIndex) of points near the room so the noise
		/// modules are sampled in batches only where needed.
		/// </summary>
		private void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId, float[] pureDistances, float[] floorNoises, float[] ceilingNoises, int startIndex, int endIndex)
		{
			_floorNoise.GetValue(worldPositions, floorNoises, startIndex, endIndex);
			_ceilingNoise.GetValue(worldPositions, ceilingNoises, startIndex, endIndex);
			for (int i = startIndex; i < endIndex; i++)
			{
				float num = pureDistances[i];
				// Noise only pushes the wall inward; floor noise fades toward the top and ceiling
				// noise toward the bottom, reaching zero two base radii above or below the centre.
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

		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			float[] array = Allocator.MallocArray<float>(worldPositions.Length);
			float[] array2 = Allocator.MallocArray<float>(worldPositions.Length);
			float[] array3 = Allocator.MallocArray<float>(worldPositions.Length);
			int startIndex = 0;
			bool flag = false;
			// Groups consecutive in-range points into runs; a far point closes the current run and
			// is given -2 without noise sampling.
			for (int i = 0; i < worldPositions.Length; i++)
			{
				Vector3 vector = worldPositions[i];
				Vector3 vector2 = vector - _center;
				vector2.x /= _axisRatios.x;
				vector2.y /= _axisRatios.y;
				vector2.z /= _axisRatios.z;
				float num = Mathf.Abs(vector2.x) + Mathf.Abs(vector2.y) + Mathf.Abs(vector2.z);
				if (num > _behindWallDistance)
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
				array[i] = num;
			}
			if (flag)
			{
				DistanceToSurface(worldPositions, distances, outputOffsetId, array, array2, array3, startIndex, worldPositions.Length);
			}
			// Scratch arrays go back to the pool on every path; they must not be held past this
			// call.
			Allocator.FreeArray(array);
			Allocator.FreeArray(array2);
			Allocator.FreeArray(array3);
		}

		public override float PavementMembership(Vector3 worldPosition)
		{
			float num = PerlinSimplexNoise.noise(worldPosition.x, _center.y, worldPosition.z);
			// Only points below half the base radius under the centre, with a little noise jitter,
			// can be floor.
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
			vector.y /= _axisRatios.y;
			float num3 = vector.y;
			// Membership is 1 below the centre line and fades to 0 over 2.5 wall thicknesses above
			// it.
			if (num3 > WallTransitionThickness * 2.5f)
			{
				return 0f;
			}
			if (num3 < 0f)
			{
				return 1f;
			}
			return 1f - num3 / WallTransitionThickness / 2.5f;
		}

		public override Vector3 GetRandomAnimalSpawnPoint(FastRandom random)
		{
			Vector3 center = _center;
			// Offsets are uniform in a square of half-size _baseRadius/2 scaled per axis; y stays
			// at the centre height.
			center.x += (random.Range(0f, _baseRadius) - _baseRadius / 2f) * _axisRatios.x;
			center.z += (random.Range(0f, _baseRadius) - _baseRadius / 2f) * _axisRatios.z;
			return center;
		}

		public CaveJoint GenerateRandomJoint(FastRandom random, CaveBlueprintShape ownerBlueprint)
		{
			// Joint sits on the sphere shrunk by the wall thickness and then stretched by the axis
			// ratios, pointing outward from the centre.
			Vector3 vector = random.OnUnitSphere() * (_baseRadius - WallTransitionThickness);
			vector.x *= _axisRatios.x;
			vector.y *= _axisRatios.y;
			vector.z *= _axisRatios.z;
			CaveJoint result = new CaveJoint(vector + _center, vector.normalized, ownerBlueprint, null);
			return result;
		}

		/// <summary>
		/// Divides by the ratios as DistanceToSurface does, so the two agree.
		/// </summary>
		public bool ContainsPoint(Vector3 point)
		{
			Vector3 vector = _center - point;
			vector.x /= _axisRatios.x;
			vector.y /= _axisRatios.y;
			vector.z /= _axisRatios.z;
			return Mathf.Abs(vector.x) + Mathf.Abs(vector.y) + Mathf.Abs(vector.z) < _baseRadius;
		}
	}
}
