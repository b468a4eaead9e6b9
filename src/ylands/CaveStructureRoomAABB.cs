/*
 * Room definition whose two factories give an empty CaveAABB or one built from a center, radiuses
 * and wall transition thickness.
 */
using UnityEngine;

namespace ylands {
	public sealed class CaveStructureRoomAABB : CaveStructureRoomEllipsoidBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveAABB();
		}

		public override CaveEllipsoidBase CreateShape(Vector3 center, Vector3 radiuses, float wallTransitionThickness) {
			return new CaveAABB(center, radiuses, wallTransitionThickness);
		}
		#endregion
	}
}
