/*
 * Represents one shape in a cave graph that grows outward through joints. Each shape is created
 * from the joint that leads to it, and it copies its rule bookkeeping from the shape that owns
 * that joint, so each branch keeps its own tally. GenerateJoints has to run before
 * InitBiotopeInfo, because InitBiotopeInfo walks the neighbour list that GenerateJoints creates.
 * InitBiotopeInfo then links this shape's biome piece to the pieces of its child shapes and its
 * parent shape.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ylands
{
	public class CaveBlueprintShape
	{
		ICaveShape _shape;
		CaveBiomePiece _biotopePiece;
		CaveJoint _parent;
		List<CaveJoint> _neighbours;
		int _graphDistance;
		float _dangerFactor;
		Dictionary<AssetID, int> _ruleUses;
		Dictionary<AssetID, int> _ruleDistances;

		public CaveBlueprintShape(ICaveShape shape, CaveJoint parent, int graphDistance, CaveStructurePassageRule generatingRule)
		{
			_shape = shape;
			_parent = parent;
			_graphDistance = graphDistance;
			_biotopePiece = new CaveBiomePiece();
			_biotopePiece.neightbours = new List<BiomePiece>();
			_biotopePiece.shape = this;

			InitRuleUses(parent, generatingRule);
			InitRuleDistances(parent, generatingRule);
		}

		public CaveJoint Parent
		{
			get { return _parent; }
		}

		public List<CaveJoint> Neighbours
		{
			get { return _neighbours; }
		}

		public int GraphDistance
		{
			get { return _graphDistance; }
		}

		public int GetRuleUses(CaveStructurePassageRule rule)
		{
			int uses;
			// A rule that has never been used on this path reports 0.
			if (!_ruleUses.TryGetValue(rule.ID, out uses))
				return 0;

			return uses;
		}

		public int GetRuleDistance(CaveStructurePassageRule rule)
		{
			int distance;
			if (!_ruleDistances.TryGetValue(rule.ID, out distance))
				return 0;

			return distance;
		}

		public ICaveShape Shape
		{
			get { return _shape; }
		}

		public CaveBiomePiece BiotopePiece
		{
			get { return _biotopePiece; }
		}

		public float DangerFactor
		{
			get { return _dangerFactor; }
			set { _dangerFactor = value; }
		}

		void InitRuleUses(CaveJoint parent, CaveStructurePassageRule generatingRule)
		{
			// The root shape's joint has no start shape, so its tallies start empty; every other
			// shape copies its parent's dictionary and never shares it.
			if (parent.StartShape == null)
				_ruleUses = new Dictionary<AssetID, int>();
			else
				_ruleUses = new Dictionary<AssetID, int>(parent.StartShape._ruleUses);

			int uses;
			if (!_ruleUses.TryGetValue(generatingRule.ID, out uses))
				uses = 0;

			_ruleUses[generatingRule.ID] = uses + 1;
		}

		void InitRuleDistances(CaveJoint parent, CaveStructurePassageRule generatingRule)
		{
			if (parent.StartShape == null)
				_ruleDistances = new Dictionary<AssetID, int>();
			else
				_ruleDistances = new Dictionary<AssetID, int>(parent.StartShape._ruleDistances);

			int uses;
			// An existing entry is not reset, so the value counts shapes since the rule first
			// appeared on the path: root by A gives {A:1}, then a child by A gives {A:2}, then a
			// child by B gives {A:3, B:1}.
			if (!_ruleDistances.TryGetValue(generatingRule.ID, out uses))
				_ruleDistances[generatingRule.ID] = 0;

			var allKeys = _ruleDistances.Keys.ToList();

			foreach (var key in allKeys)
				_ruleDistances[key] = _ruleDistances[key] + 1;
		}

		public void InitBiotopeInfo()
		{
			_biotopePiece.danger = DangerFactor;

			_shape.InitBiotopeInfo(_biotopePiece);

			// If the first call leaves projectedArea negative, the shape gets one more call, and
			// the second result is kept whatever it is.
			if (_biotopePiece.projectedArea < 0.0f)
				_shape.InitBiotopeInfo(_biotopePiece);

			// The list is rebuilt on each call so that repeated calls add no duplicates, and
			// joints without an end shape yet are skipped.
			_biotopePiece.neightbours = new List<BiomePiece>();
			for (int i = 0; i < _neighbours.Count; ++i)
			{
				if (_neighbours[i] == null || _neighbours[i].EndShape == null)
					continue;

				_biotopePiece.neightbours.Add(_neighbours[i].EndShape.BiotopePiece);
			}
			// Only a non-root shape links back to the shape it grew from.
			if (_parent.StartShape != null)
				_biotopePiece.neightbours.Add(_parent.StartShape.BiotopePiece);
		}

		internal List<CaveJoint> GenerateJoints(CaveStructurePassageRulePart partRule, CaveStructurePart part, FastRandom rnd)
		{
			_neighbours = new List<CaveJoint>();

			// Shapes more than 100 steps from the root get an empty joint list, which stops growth
			// along that branch.
			if (GraphDistance > 100)
				return _neighbours;

			_shape.GenerateJoints(_neighbours, partRule, part, rnd, this);

			return _neighbours;
		}

		public bool IsAboveTerrain(HeightMapGenerator heightMapGenerator)
		{
			return _shape.IsAboveTerrain(heightMapGenerator);
		}
	}
}
