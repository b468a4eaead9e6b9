/*
 * Room definition whose factories create a CaveDiamond, either empty or from a given center,
 * radiuses and wall transition thickness.
 */
using UnityEngine;

namespace ylands {
	public sealed class CaveStructureRoomDiamond : CaveStructureRoomEllipsoidBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveDiamond();
		}

		public override CaveEllipsoidBase CreateShape(Vector3 center, Vector3 radiuses, float wallTransitionThickness) {
			return new CaveDiamond(center, radiuses, wallTransitionThickness);
		}
		#endregion
	}
}
