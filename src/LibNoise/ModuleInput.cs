/*
 * Points at a run of Vector3 points inside a shared array by start offset; Slice keeps the same
 * array.
 */
using UnityEngine;

namespace LibNoise
{
	public struct ModuleInput
	{
		public readonly Vector3[] Data;
		public readonly int Begin;

		public ModuleInput(Vector3[] data, int begin)
		{
			Data = data;
			Begin = begin;
		}

		public ModuleInput Slice( int offset )
		{
			return new ModuleInput( Data, Begin + offset );
		}
	}
}
