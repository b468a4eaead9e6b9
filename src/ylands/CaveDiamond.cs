/*
 * Cave room shaped as an octahedron: the distance from the centre is the sum of the absolute
 * offsets after each axis is divided by its ratio, so the surface lies where that sum equals
 * _baseRadius. DistanceToSurface first computes these raw distances and marks points beyond
 * _behindWallDistance with -2. It hands each contiguous run of nearer points to the private
 * overload, which evaluates the floor and ceiling noise for the run in one batch and roughens the
 * wall with it. InitNoises and InitHelperVariables must run first.
 */
using System;
using ylands.persistence;
using TerrainEngine;
using UnityEngine;
namespace ylands
{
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

		private void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId, float[] pureDistances, float[] floorNoises, float[] ceilingNoises, int startIndex, int endIndex)
		{
			_floorNoise.GetValue(worldPositions, floorNoises, startIndex, endIndex);
			_ceilingNoise.GetValue(worldPositions, ceilingNoises, startIndex, endIndex);
			for (int i = startIndex; i < endIndex; i++)
			{
				float distance = pureDistances[i];
				float floorNoise = Mathf.Abs(floorNoises[i] * _floorNoiseMultiplier);
				float ceilingNoise = Mathf.Abs(ceilingNoises[i] * _ceilingNoiseMultiplier);
				float floorNoiseWeight = 1f;
				float ceilingNoiseWeight = 1f;
				float heightAboveCenter = (worldPositions[i].y - _center.y) / _axisRatios.y;
				// Below the centre the ceiling noise fades, and above it the floor noise fades,
				// each to half strength one base radius away; for example, heightAboveCenter =
				// -_baseRadius gives a ceiling weight of 0.5. The larger weighted noise is added
				// to the distance, which pushes the wall inwards.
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
					// Here the wall band is scaled by FloorHeight and clamped: with base 5, wall
					// thickness 1 and FloorHeight 2, a distance of 4.5 gives 0.25.
					distances[outIndex] = Mathf.Clamp01((distance - _freeSpaceRadius) / FloorHeight);
				}
			}
		}

		public override void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId)
		{
			// Scratch buffers from Allocator, sized to the input and released at the end; entries
			// are written and read only for indices inside a run.
			float[] pureDistances = Allocator.MallocArray<float>(worldPositions.Length);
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
				float distance = Mathf.Abs(scaledOffset.x) + Mathf.Abs(scaledOffset.y) + Mathf.Abs(scaledOffset.z);
				// A far point ends the current run: the run [startIndex, i) is processed before
				// moving on, so noise is never evaluated for -2 points.
				if (distance > _behindWallDistance)
				{
					distances[i + outputOffsetId] = -2f;
					if (!inRun)
					{
						continue;
					}
					DistanceToSurface(worldPositions, distances, outputOffsetId, pureDistances, floorNoises, ceilingNoises, startIndex, i);
					inRun = false;
					continue;
				}
				if (!inRun)
				{
					startIndex = i;
				}
				inRun = true;
				pureDistances[i] = distance;
			}
			// Processes a run that reaches the end of the input.
			if (inRun)
			{
				DistanceToSurface(worldPositions, distances, outputOffsetId, pureDistances, floorNoises, ceilingNoises, startIndex, worldPositions.Length);
			}
			Allocator.FreeArray(pureDistances);
			Allocator.FreeArray(floorNoises);
			Allocator.FreeArray(ceilingNoises);
		}

		public override float PavementMembership(Vector3 worldPosition)
		{
			// Pavement exists only more than half a base radius below the centre, a threshold
			// shifted by simplex noise, and only where the floor noise stays at or below 0.1.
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
			scaledOffset.y /= _axisRatios.y;
			float heightAboveCenter = scaledOffset.y;
			// Membership is 1 at or below the centre and falls linearly to 0 at 2.5 wall
			// thicknesses above it.
			if (heightAboveCenter > WallTransitionThickness * 2.5f)
			{
				return 0f;
			}
			if (heightAboveCenter < 0f)
			{
				return 1f;
			}
			return 1f - heightAboveCenter / WallTransitionThickness / 2.5f;
		}

		public override Vector3 GetRandomAnimalSpawnPoint(FastRandom random)
		{
			Vector3 center = _center;
			// Offsets in x and z are uniform within plus or minus half the base radius, stretched
			// by the axis ratios; the height stays at the centre.
			center.x += (random.Range(0f, _baseRadius) - _baseRadius / 2f) * _axisRatios.x;
			center.z += (random.Range(0f, _baseRadius) - _baseRadius / 2f) * _axisRatios.z;
			return center;
		}

		public CaveJoint GenerateRandomJoint(FastRandom random, CaveBlueprintShape ownerBlueprint)
		{
			// A random direction scaled to the free-space radius and stretched by the axis ratios,
			// so the joint sits at the inner edge of the wall band and faces outward along the
			// offset.
			Vector3 offset = random.OnUnitSphere() * (_baseRadius - WallTransitionThickness);
			offset.x *= _axisRatios.x;
			offset.y *= _axisRatios.y;
			offset.z *= _axisRatios.z;
			return new CaveJoint(offset + _center, offset.normalized, ownerBlueprint, null);
		}

		/// <summary>
		/// Divides by the ratios as DistanceToSurface does, so the two agree.
		/// </summary>
		public bool ContainsPoint(Vector3 point)
		{
			Vector3 scaledOffset = _center - point;
			scaledOffset.x /= _axisRatios.x;
			scaledOffset.y /= _axisRatios.y;
			scaledOffset.z /= _axisRatios.z;
			return Mathf.Abs(scaledOffset.x) + Mathf.Abs(scaledOffset.y) + Mathf.Abs(scaledOffset.z) < _baseRadius;
		}
	}
}
