/*
 * Kinds of path by medium, ground, fluid or flying, numbered 0 to 2.
 */
using UnityEngine;

namespace TerrainEngine {
	public enum PathTypes {
		GROUND_PATH = 0,
		FLUID_PATH = 1,
		FLYING_PATH = 2
	}
}
