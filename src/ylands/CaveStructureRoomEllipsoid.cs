/*
 * Room definition whose factories create a CaveEllipsoid, either with defaults or from a center,
 * per-axis radiuses and a wall transition thickness.
 */
using UnityEngine;

namespace ylands {
	public sealed class CaveStructureRoomEllipsoid : CaveStructureRoomEllipsoidBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveEllipsoid();
		}

		public override CaveEllipsoidBase CreateShape(Vector3 center, Vector3 radiuses, float wallTransitionThickness) {
			return (new CaveEllipsoid(center, radiuses, wallTransitionThickness));
		}
		#endregion
	}
}
