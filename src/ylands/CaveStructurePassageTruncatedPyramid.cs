/*
 * Passage definition whose factory produces a new CaveTruncatedPyramid.
 */
namespace ylands {
	public sealed class CaveStructurePassageTruncatedPyramid : CaveStructurePassageTruncatedConeBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveTruncatedPyramid();
		}
		#endregion
	}
}
