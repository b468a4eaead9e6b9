/*
 * Passage definition whose factory creates a fresh CaveBlock for CaveStructurePassage to
 * configure.
 */
namespace ylands {
	public sealed class CaveStructurePassageBlock : CaveStructurePassageCylinderBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveBlock();
		}
		#endregion
	}
}
