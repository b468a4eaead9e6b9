/*
 * Overlays one 8-byte slot as long, ulong, double or two Blob32 halves at byte offsets 0 and 4.
 */
using System.Runtime.InteropServices;

namespace ylands.persistence
{
	[StructLayout(LayoutKind.Explicit)]
	public struct Blob64
	{
		[FieldOffset(0)]
		public long s64;

		[FieldOffset(0)]
		public ulong u64;

		[FieldOffset(0)]
		public double f64;

		[FieldOffset(0)]
		public Blob32 _1;

		[FieldOffset(4)]
		public Blob32 _2;
	}
}
