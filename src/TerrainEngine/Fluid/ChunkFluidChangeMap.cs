/*
 * Defines a 32-bit fluid bit set, where All has every bit set, and a multi-value map from chunk
 * references to fluid change entries.
 */
using System;


namespace TerrainEngine.Fluid {

	public struct FluidBitSet {
		public Int32 Bits;

		public static FluidBitSet All {
			get {
				FluidBitSet fbs;
				fbs.Bits = ~0;
				return fbs;
			}
		}
	}

	public class ChunkFluidChangeMap : MultiValueDictionary<TerrainChunkRef, ChunkFluidChangeInfo> {

		public ChunkFluidChangeMap()
			: base(32) {
		}
	}
}
