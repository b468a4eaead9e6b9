/*
 * Wraps a single short in a struct with sequential, one-byte-packed layout.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace TerrainEngine
{
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct MarchingCubesCellTriangle {
		public short Indices;
	}
}
