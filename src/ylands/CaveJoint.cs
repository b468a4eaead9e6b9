/*
 * Holds a connection point between cave shapes: its place and facing, the shape it leaves, the
 * shape it leads to, and the rule for what comes next.
 */
using UnityEngine;

namespace ylands
{
	public class CaveJoint
	{
		public Vector3 Position;
		public Vector3 Normal;
		public CaveBlueprintShape StartShape;
		public CaveBlueprintShape EndShape;
		public CaveStructurePassageJointRule Rule;
		public int DistanceToShapeStart;
		public float DangerFactor;

		public CaveJoint(Vector3 position, Vector3 normal, CaveBlueprintShape startShape, CaveStructurePassageJointRule nextRule)
		{
			Position = position;
			// Stored at unit length, so callers may pass any nonzero direction.
			Normal = normal.normalized;
			StartShape = startShape;
			Rule = nextRule;
			DangerFactor = 0.0f;
		}
	}
}
