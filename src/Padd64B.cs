using System.Runtime.InteropServices;

/// <summary>
/// 64 bytes of padding between fields that different threads write, so that they do not share a cache line.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 64)]
public struct Padd64B
{
}
