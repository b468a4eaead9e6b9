/*
 * Shared geometry for straight cave passages modelled as a cylinder between a start and an end
 * point, with one radius and a height ratio that squashes or stretches the cross-section
 * vertically. The constructor and InitHelperVariables turn the endpoints and radius into cached
 * direction, length, squared-radius and axis-limit fields. The subclass distance test and the
 * pavement and block queries read those caches, so they must be recomputed after the endpoints or
 * radius change. SetParameters picks the radius and height ratio, and DoSerialize/DoDeserialize
 * persist only those two values after the base passage data.
 */
using System.Collections.Generic;
using ylands.persistence;
using UnityEngine;
namespace ylands
{
	public abstract class CaveCylinderBase : CavePassage
	{
		protected float _radius;

		/// <summary>
		/// Vertical divisor of the cross-section: PavementMembership divides the floor depth by it,
		/// so 1 gives a round tube.
		/// </summary>
		protected float _heightRatio;

		protected Vector3 _direction;

		protected float _directionMagnitude;

		protected float _directionSqrMagnitude;

		/// <summary>
		/// Radius of the fully open core; the wall band of width WallTransitionThickness lies
		/// between it and _radius.
		/// </summary>
		protected float _freeSpaceRadius;

		protected float _radiusSqr;

		protected float _halfPavementWidthSqr;

		/// <summary>
		/// Limits on the axis parameter u (0 at the start, 1 at the end) beyond which points are
		/// treated as far behind the wall; set in InitHelperVariables.
		/// </summary>
		protected float _outerMinU;

		protected float _outerMaxU;

		public CaveCylinderBase()
		{
		}

		public CaveCylinderBase(Vector3 startPoint, Vector3 endPoint, float radius, float wallTransitionThickness)
			: base(startPoint, endPoint, wallTransitionThickness)
		{
			// Set here so that InitHelperVariables, called next, computes its helper fields from
			// these values.
			_startPoint = startPoint;
			_endPoint = endPoint;
			_radius = radius;
			InitHelperVariables();
		}

		public override void InitHelperVariables()
		{
			_direction = _endPoint - _startPoint;
			_directionSqrMagnitude = _direction.sqrMagnitude;
			_directionMagnitude = Mathf.Sqrt(_directionSqrMagnitude);
			_freeSpaceRadius = _radius - WallTransitionThickness;
			_radiusSqr = _radius * _radius;
			float halfPavementWidth = _radius - FloorPavementDistanceFromWalls;
			_halfPavementWidthSqr = halfPavementWidth * halfPavementWidth;
			// With a length of 10 this gives -0.2 and 1.2, a band reaching 2 world units past each
			// end, expressed in units of u.
			_outerMinU = -2f / _directionMagnitude;
			_outerMaxU = 0f - _outerMinU + 1f;
		}

		public override float PavementMembership(Vector3 worldPosition)
		{
			float flatSqrMagnitude = _direction.x * _direction.x + _direction.z * _direction.z;
			// Projects onto the axis using only x and z, so u measures progress along the
			// passage's ground track; a vertical passage has no track and uses the start point (u
			// = 0). u is not clamped, so the axis extends beyond both ends.
			float u = flatSqrMagnitude > 0f ? ((worldPosition.x - _startPoint.x) * _direction.x + (worldPosition.z - _startPoint.z) * _direction.z) / flatSqrMagnitude : 0f;
			Vector3 axisPoint = _startPoint + u * _direction;
			// Points above the axis are in the upper half and never count as pavement.
			if (axisPoint.y < worldPosition.y)
			{
				return 0f;
			}
			float flatDistanceSqr = VectorUtil.FlatDistanceSqr(axisPoint, worldPosition);
			if (flatDistanceSqr > _halfPavementWidthSqr)
			{
				return 0f;
			}
			// Depth of the circular floor below the axis at this horizontal offset, compressed by
			// _heightRatio; for example, radius 4, offset 0 and ratio 1 give 4.
			float floorDepth = Mathf.Sqrt(_radiusSqr - flatDistanceSqr) / _heightRatio;
			float heightAboveFloor = floorDepth - (axisPoint.y - worldPosition.y);
			// Continuing that example with the point 3 below the axis and FloorHeight 2, the
			// height above the floor is 1, which gives 0.5. Points at or below the floor give 1,
			// and points FloorHeight or more above it give 0.
			return Mathf.Clamp01(1f - heightAboveFloor / FloorHeight);
		}

		public override void GetContainingBlocks(Vector3 blockSizes, HashSet<VectorI3> outBlocks)
		{
			// Around points along the axis, samples the centre, the edge midpoints and the corners
			// of a cube of half-size BiggestRadius, but not its face centres, and adds the block
			// of each sample.
			float biggestRadius = BiggestRadius;
			Vector3[] sampleOffsets = new Vector3[21]
			{
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, biggestRadius, biggestRadius),
				new Vector3(0f, biggestRadius, 0f - biggestRadius),
				new Vector3(0f, 0f - biggestRadius, biggestRadius),
				new Vector3(0f, 0f - biggestRadius, 0f - biggestRadius),
				new Vector3(biggestRadius, 0f, biggestRadius),
				new Vector3(biggestRadius, 0f, 0f - biggestRadius),
				new Vector3(0f - biggestRadius, 0f, biggestRadius),
				new Vector3(0f - biggestRadius, 0f, 0f - biggestRadius),
				new Vector3(biggestRadius, biggestRadius, 0f),
				new Vector3(biggestRadius, 0f - biggestRadius, 0f),
				new Vector3(0f - biggestRadius, biggestRadius, 0f),
				new Vector3(0f - biggestRadius, 0f - biggestRadius, 0f),
				new Vector3(biggestRadius, biggestRadius, biggestRadius),
				new Vector3(biggestRadius, biggestRadius, 0f - biggestRadius),
				new Vector3(biggestRadius, 0f - biggestRadius, biggestRadius),
				new Vector3(biggestRadius, 0f - biggestRadius, 0f - biggestRadius),
				new Vector3(0f - biggestRadius, biggestRadius, biggestRadius),
				new Vector3(0f - biggestRadius, biggestRadius, 0f - biggestRadius),
				new Vector3(0f - biggestRadius, 0f - biggestRadius, biggestRadius),
				new Vector3(0f - biggestRadius, 0f - biggestRadius, 0f - biggestRadius)
			};
			Vector3 normalized = _direction.normalized;
			float length = Mathf.Sqrt(_directionSqrMagnitude);
			float floorHeight = FloorHeight;
			// Samples every FloorHeight along the axis: with length 10 and FloorHeight 3 that is
			// 0, 3, 6 and 9, and the loop below adds the end point at 10.
			int stepCount = Mathf.FloorToInt(length / floorHeight);
			for (int i = 0; i < stepCount; i++)
			{
				for (int j = 0; j < sampleOffsets.Length; j++)
				{
					outBlocks.Add(TerrainUtil.GetBlockFromWorldPosition(_startPoint + sampleOffsets[j] + normalized * i * floorHeight, blockSizes));
				}
			}
			for (int k = 0; k < sampleOffsets.Length; k++)
			{
				outBlocks.Add(TerrainUtil.GetBlockFromWorldPosition(_endPoint + sampleOffsets[k], blockSizes));
			}
		}

		public override void DoSerialize(BinarySerializer bs)
		{
			// DoDeserialize reads the base data, then the radius, then the height ratio, so both
			// methods must change together. Cached helper fields are not stored and come from
			// InitHelperVariables.
			base.DoSerialize(bs);
			bs.Write(_radius);
			bs.Write(_heightRatio);
		}

		public override void DoDeserialize(BinaryDeserializer bd, int ylandSettingsVersion)
		{
			base.DoDeserialize(bd, ylandSettingsVersion);
			_radius = bd.ReadFloat();
			_heightRatio = bd.ReadFloat();
		}

		public override Vector3 GetRandomAnimalSpawnPoint(FastRandom random)
		{
			// Picks a point between 20% and 80% of the way along the axis, keeping its height,
			// then shifts it horizontally by a randomFullCircle point scaled to half the radius.
			Vector3 spawnPoint = _startPoint + (random.randomFloatAbs() * 0.6f + 0.2f) * (_endPoint - _startPoint);
			Vector2 diskPoint = _radius / 2f * random.randomFullCircle();
			spawnPoint.x += diskPoint.x;
			spawnPoint.z += diskPoint.y;
			return spawnPoint;
		}

		public override int GetRadiusesCount()
		{
			// A cylinder has one radius and one height ratio, so the accessors below ignore the
			// ids they are passed.
			return 1;
		}

		public override void SetRadius(int radiusId, float radius)
		{
			// Only the stored radius changes; _radiusSqr, _freeSpaceRadius and the u limits keep
			// their old values until InitHelperVariables runs again.
			_radius = radius;
		}

		public override float GetRadius(int radiusId)
		{
			return _radius;
		}

		public override int GetHeightRatiosCount()
		{
			return 1;
		}

		public override void SetHeightRatio(int ratioId, float ratio)
		{
			_heightRatio = ratio;
		}

		public override float GetHeightRatio(int ratioId)
		{
			return _heightRatio;
		}

		public override void SetParameters(CaveStructurePassageShape structurePassageShape, CavePassage startShape, CaveStructurePassage caveStructurePassage, FastRandom rnd)
		{
			base.SetParameters(structurePassageShape, startShape, caveStructurePassage, rnd);
			// If the shape is not a CaveStructurePassageCylinderBase, the cast yields null and the
			// range lookups below throw.
			CaveStructurePassageCylinderBase caveStructurePassageCylinderBase = structurePassageShape as CaveStructurePassageCylinderBase;
			// Continues from the previous shape's last radius plus a random variance, then clamps
			// into this shape's allowed range; the height ratio below is handled the same way.
			_radius = startShape.GetRadius(startShape.GetRadiusesCount() - 1) + rnd.Range(caveStructurePassage.RadiusVariance.x, caveStructurePassage.RadiusVariance.y);
			_radius = Mathf.Clamp(_radius, caveStructurePassageCylinderBase.RadiusRange.x, caveStructurePassageCylinderBase.RadiusRange.y);
			_heightRatio = startShape.GetHeightRatio(startShape.GetHeightRatiosCount() - 1) + rnd.Range(caveStructurePassage.HeightRatioVariance.x, caveStructurePassage.HeightRatioVariance.y);
			_heightRatio = Mathf.Clamp(_heightRatio, caveStructurePassageCylinderBase.HeightRatioRange.x, caveStructurePassageCylinderBase.HeightRatioRange.y);
		}

		public override void SetParameters(CaveStructurePassageShape structurePassageShape, FastRandom rnd)
		{
			base.SetParameters(structurePassageShape, rnd);
			CaveStructurePassageCylinderBase caveStructurePassageCylinderBase = structurePassageShape as CaveStructurePassageCylinderBase;
			// With no preceding shape, the radius and height ratio are drawn directly from the
			// shape's ranges.
			_radius = rnd.Range(caveStructurePassageCylinderBase.RadiusRange.x, caveStructurePassageCylinderBase.RadiusRange.y);
			_heightRatio = rnd.Range(caveStructurePassageCylinderBase.HeightRatioRange.x, caveStructurePassageCylinderBase.HeightRatioRange.y);
		}
	}
}
