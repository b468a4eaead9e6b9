/*
 * Shared base of the block, cylinder and round-ended cylinder passage definitions, adding radius
 * and height-ratio range pairs.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands {
	public abstract class CaveStructurePassageCylinderBase : CaveStructurePassageShape {
		public Vector2 RadiusRange = new Vector2(3f, 6.0f);
		public Vector2 HeightRatioRange = new Vector2(0.75f, 1.25f);
	}
}
