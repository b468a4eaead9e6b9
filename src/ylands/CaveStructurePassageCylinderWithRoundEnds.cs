/*
 * Passage definition that creates a new CaveCylinderWithRoundEnds for each generated passage.
 */
namespace ylands {
	public sealed class CaveStructurePassageCylinderWithRoundEnds : CaveStructurePassageCylinderBase {
		#region Code
		internal override CaveShape GenerateCaveShape() {
			return new CaveCylinderWithRoundEnds();
		}
		#endregion
	}
}
