/*
 * Passage definition whose factory produces a new CaveTruncatedCone.
 */
namespace ylands {
	public sealed class CaveStructurePassageTruncatedCone : CaveStructurePassageTruncatedConeBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveTruncatedCone();
		}
		#endregion
	}
}
