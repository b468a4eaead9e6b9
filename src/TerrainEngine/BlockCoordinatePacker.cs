using UnityEngine;

namespace TerrainEngine
{
	/// <summary>
	/// Packs block coordinates into one long so chunk maps can key on a single integer.
	/// </summary>
	public static class BlockCoordinatePacker
	{
		/// <summary>
		///    Stash sign in 24th bit, use remaining 23 bits for value
		/// </summary>
		private const uint k23BottomBits = 0x7FFFFF;
		/// <summary>
		/// Sign-magnitude, not two's complement: x and z cover -8388607 to 8388607, and larger
		/// magnitudes spill into the sign bit.
		/// </summary>
		private const uint k24thBit      = 0x800000;

		/// <summary>
		///    Describes packing layout
		///    y: bit63 -> bit48, z: bit47 -> bit24, x: bit23 -> bit00
		/// </summary>
		public static long Pack(VectorI3 coordinate)
		{
			// y is not masked; a negative y sign-extends across bits 63 to 48 only, which is fine
			// because bits 48 and up belong to y.
			return
			(long) Pack24BitDirect(coordinate.x) |
			((long) Pack24BitDirect(coordinate.z) << 24) |
			((long) coordinate.y << 48);
		}
		
		public static VectorI3 Unpack(long packedCoordinate)
		{
			VectorI3 result;
    		// The short cast restores the sign of y, so y keeps the range -32768 to 32767.
    		result.y = (short)(0xFFFFL & (packedCoordinate >> 48));
			result.x = Unpack24BitDirect((uint)packedCoordinate);
			result.z = Unpack24BitDirect((uint)(packedCoordinate >> 24));
			return result;
		}
		
		/// <summary>
		/// Example: -5 packs to 0x800005 and 5 packs to 0x000005.
		/// </summary>
		public static uint Pack24BitDirect(int unpacked) =>
			unchecked(unpacked >= 0
				? (uint)unpacked
				: ((uint) -unpacked) | k24thBit);

		public static int Unpack24BitDirect(uint packed) =>
			unchecked((packed & k24thBit) == 0
				? (int)  (packed &  k23BottomBits)
				: (int) -(packed &  k23BottomBits));
	}
}
