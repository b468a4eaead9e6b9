/*
 * Overlays one 2-byte slot as ushort, short or two separate bytes; byte order follows machine
 * endianness.
 */
using System.Runtime.InteropServices;

namespace ylands.persistence
{
	[StructLayout(LayoutKind.Explicit)]
	public struct Blob16
	{
		[FieldOffset(0)]
		public ushort u16;

		[FieldOffset(0)]
		public short s16;

		[FieldOffset(0)]
		public byte _1;

		[FieldOffset(1)]
		public byte _2;
	}
}
