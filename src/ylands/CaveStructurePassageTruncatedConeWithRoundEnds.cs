/*
 * Passage definition whose factory returns a fresh CaveTruncatedConeWithRoundEnds for each
 * passage.
 */
namespace ylands {
	public sealed class CaveStructurePassageTruncatedConeWithRoundEnds : CaveStructurePassageTruncatedConeBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveTruncatedConeWithRoundEnds();
		}
		#endregion
	}
}
