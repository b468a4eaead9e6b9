/*
 * Shared state for rooms defined around a centre by a base radius and per-axis ratios, with floor
 * and ceiling noise that roughen the walls. The constructor stores the vertical radius as
 * _baseRadius and the other radii relative to it. InitHelperVariables derives the outer bounds and
 * distance thresholds that the block, terrain and biotope queries read, and InitNoises builds the
 * noise modules from their asset ids. Subclasses supply the actual distance test.
 */
using System.Collections.Generic;
using System;
using ylands.persistence;
using TerrainEngine;
using UnityEngine;
namespace ylands
{
	public abstract class CaveEllipsoidBase : CaveShape
	{
		protected AssetID _floorNoiseID;

		protected AssetID _ceilingNoiseID;

		protected float _floorNoiseMultiplier;

		protected float _ceilingNoiseMultiplier;

		protected Vector3 _center;

		protected float _baseRadius;

		/// <summary>
		/// Radii divided by _baseRadius; the constructor sets y to 1.
		/// </summary>
		protected Vector3 _axisRatios;

		/// <summary>
		/// Box around the shape with 2 world units of margin on each side; rebuilt by
		/// InitHelperVariables.
		/// </summary>
		protected Bounds _outerBounds;

		protected float _freeSpaceRadius;

		protected LibNoise.IModule _floorNoise;

		protected LibNoise.IModule _ceilingNoise;

		/// <summary>
		/// Scaled distance beyond which the subclasses' DistanceToSurface writes the -2 marker: the
		/// base radius plus 2.
		/// </summary>
		protected float _behindWallDistance;

		protected float _behindWallDistanceSq;

		public AssetID FloorNoiseID
		{
			set
			{
				_floorNoiseID = value;
			}
		}

		public AssetID CeilingNoiseID
		{
			set
			{
				_ceilingNoiseID = value;
			}
		}

		public float FloorNoiseMultiplier
		{
			set
			{
				_floorNoiseMultiplier = value;
			}
		}

		public float CeilingNoiseMultiplier
		{
			set
			{
				_ceilingNoiseMultiplier = value;
			}
		}

		public Bounds Bounds
		{
			get
			{
				// Recomputes the helper fields on each read so the bounds match the current centre
				// and radii.
				InitHelperVariables();
				return _outerBounds;
			}
		}

		public CaveEllipsoidBase()
		{
		}

		public CaveEllipsoidBase(Vector3 center, Vector3 radiuses, float wallTransitionThickness)
			: base(wallTransitionThickness)
		{
			_floorNoiseID = new AssetID(5);
			_ceilingNoiseID = new AssetID(6);
			_floorNoiseMultiplier = 4f;
			_ceilingNoiseMultiplier = 4f;
			_center = center;
			// Example: radiuses (10, 5, 20) give base radius 5 and ratios (2, 1, 4).
			_baseRadius = radiuses.y;
			_axisRatios = new Vector3(radiuses.x / _baseRadius, 1f, radiuses.z / _baseRadius);
		}

		public override void GetContainingBlocks(Vector3 blockSizes, HashSet<VectorI3> outBlocks)
		{
			// Floor of the minimum and ceiling of the maximum, with inclusive loops, so every
			// block the bounds touch is added; bounds x from -3 to 9 with block size 4 give blocks
			// -1 to 3. _outerBounds must already be set by InitHelperVariables.
			VectorI3 minBlock = new VectorI3(Mathf.FloorToInt(_outerBounds.min.x / blockSizes.x), Mathf.FloorToInt(_outerBounds.min.y / blockSizes.y), Mathf.FloorToInt(_outerBounds.min.z / blockSizes.z));
			VectorI3 maxBlock = new VectorI3(Mathf.CeilToInt(_outerBounds.max.x / blockSizes.x), Mathf.CeilToInt(_outerBounds.max.y / blockSizes.y), Mathf.CeilToInt(_outerBounds.max.z / blockSizes.z));
			VectorI3 block = new VectorI3();
			for (int i = minBlock.x; i <= maxBlock.x; i++)
			{
				block.x = i;
				for (int j = minBlock.y; j <= maxBlock.y; j++)
				{
					block.y = j;
					for (int k = minBlock.z; k <= maxBlock.z; k++)
					{
						block.z = k;
						outBlocks.Add(block);
					}
				}
			}
		}

		public override void InitHelperVariables()
		{
			// With base 5 and ratios (2, 1, 4), the size is (24, 14, 44): the shape's full extent
			// plus 2 on each side.
			_outerBounds = new Bounds(_center, 2f * _baseRadius * _axisRatios + 2f * Vector3.one * 2f);
			_freeSpaceRadius = _baseRadius - WallTransitionThickness;
			_behindWallDistance = _baseRadius + 2f;
			_behindWallDistanceSq = _behindWallDistance * _behindWallDistance;
		}

		public override void InitNoises(YlandNoiseBuildContext noiseBuilder)
		{
			// Must run before any DistanceToSurface or PavementMembership call, since both read
			// these modules.
			_floorNoise = g.DB.GetNoise(_floorNoiseID).Noise.CreateNoise(noiseBuilder);
			_ceilingNoise = g.DB.GetNoise(_ceilingNoiseID).Noise.CreateNoise(noiseBuilder);
		}

		public override bool IsAboveTerrain(HeightMapGenerator heightMapGenerator)
		{
			Vector2[] corners = new Vector2[4]
			{
				new Vector2(_outerBounds.min.x, _outerBounds.min.z),
				new Vector2(_outerBounds.min.x, _outerBounds.max.z),
				new Vector2(_outerBounds.max.x, _outerBounds.min.z),
				new Vector2(_outerBounds.max.x, _outerBounds.max.z)
			};
			for (int i = 0; i < corners.Length; i++)
			{
				// Checks the ground height at the four horizontal corners of the bounds, dividing
				// the coordinates by 0.75 before sampling; a single corner whose ground lies below
				// the bottom of the bounds is enough to return true.
				if (heightMapGenerator.GetRealHeight(corners[i].x / 0.75f, corners[i].y / 0.75f) < _outerBounds.min.y)
				{
					return true;
				}
			}
			return false;
		}

		public override void InitBiotopeInfo(CaveBiomePiece caveBiomePiece)
		{
			caveBiomePiece.normal = Vector3.up;
			caveBiomePiece.heightMin = _outerBounds.min.y;
			caveBiomePiece.heightMax = _outerBounds.max.y;
			caveBiomePiece.heightAvg = _outerBounds.center.y;
			caveBiomePiece.aspect = 0f;
			caveBiomePiece.orientation = 0f;
			caveBiomePiece.aspectOrientation = 0f;
			caveBiomePiece.steepness = 0f;
			// Smallest and largest actual radii; the projected area is that of the horizontal
			// ellipse with both radii shrunk by the wall thickness.
			caveBiomePiece.smallestRadius = Mathf.Min(_axisRatios.x, _axisRatios.y, _axisRatios.z) * _baseRadius;
			caveBiomePiece.biggestRadius = Mathf.Max(_axisRatios.x, _axisRatios.y, _axisRatios.z) * _baseRadius;
			caveBiomePiece.projectedArea = (float)Math.PI * (_axisRatios.x * _baseRadius - WallTransitionThickness) * (_axisRatios.z * _baseRadius - WallTransitionThickness);
		}

		public override void DoSerialize(BinarySerializer bs)
		{
			base.DoSerialize(bs);
			// The write order is the persisted layout, and the noise ids are stored as ints;
			// derived helper fields and noise modules are not written.
			bs.Write(_center);
			bs.Write(_baseRadius);
			bs.Write(_axisRatios);
			bs.Write((int)_floorNoiseID);
			bs.Write((int)_ceilingNoiseID);
			bs.Write(_floorNoiseMultiplier);
			bs.Write(_ceilingNoiseMultiplier);
		}
	}
}
