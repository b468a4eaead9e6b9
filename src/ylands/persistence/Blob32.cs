/*
 * Overlays one 4-byte slot so the same bits read as uint, int, float or four separate bytes, with
 * no numeric conversion; byte order follows the machine.
 */
using System.Runtime.InteropServices;

namespace ylands.persistence
{
	[StructLayout(LayoutKind.Explicit)]
	public struct Blob32
	{
		[FieldOffset(0)]
		public uint u32;

		[FieldOffset(0)]
		public int s32;

		[FieldOffset(0)]
		public float f32;

		[FieldOffset(0)]
		public byte _1;

		[FieldOffset(1)]
		public byte _2;

		[FieldOffset(2)]
		public byte _3;

		[FieldOffset(3)]
		public byte _4;
	}
}
