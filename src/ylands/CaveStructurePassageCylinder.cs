/*
 * Passage definition that hands CaveStructurePassage a new CaveCylinder each time a passage is
 * generated.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands {
	public sealed class CaveStructurePassageCylinder : CaveStructurePassageCylinderBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveCylinder();
		}
		#endregion
	}
}
