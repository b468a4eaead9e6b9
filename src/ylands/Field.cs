/*
 * Overlays 32-bit, 16-bit and 8-bit integer views, a float view and a bool view on the same four
 * bytes. Writing any member therefore changes what the others read.
 */
using System.Runtime.InteropServices;

namespace ylands
{
	[StructLayout(LayoutKind.Explicit)]
	public struct Field
	{
		[FieldOffset(0)] public uint u32;
		[FieldOffset(0)] public int s32;
		[FieldOffset(0)] public float f32;

		[FieldOffset(0)] public ushort u16_1;
		/// <summary>
		/// This field starts at byte 2, so u16_1 and u16_2 split u32 into halves whose order
		/// follows the platform's byte order.
		/// </summary>
		[FieldOffset(sizeof(ushort))] public ushort u16_2;

		[FieldOffset(0)] public short s16_1;
		[FieldOffset(sizeof(short))] public short s16_2;

		/// <summary>
		/// This reads only byte 0 of the shared storage.
		/// </summary>
		[FieldOffset(0)] public bool boolean;

		[FieldOffset(0)] public byte u8_1;
		[FieldOffset(1)] public byte u8_2;
		[FieldOffset(2)] public byte u8_3;
		[FieldOffset(3)] public byte u8_4;

		[FieldOffset(0)] public sbyte s8_1;
		[FieldOffset(1)] public sbyte s8_2;
		[FieldOffset(2)] public sbyte s8_3;
		[FieldOffset(3)] public sbyte s8_4;
	}
}
