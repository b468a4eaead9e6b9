/*
 * Base of the truncated cone, round-ended cone and truncated pyramid definitions; it adds separate
 * start and end ranges for radius and height ratio, plus delta ranges that default to zero width.
 */
using UnityEngine;

namespace ylands {
	public abstract class CaveStructurePassageTruncatedConeBase : CaveStructurePassageShape {
		public Vector2 RadiusStartPointRange = new Vector2(3f, 6.0f);
		public Vector2 RadiusEndPointRange = new Vector2(3f, 6.0f);
		public Vector2 HeightRatioStartPointRange = new Vector2(0.75f, 1.25f);
		public Vector2 HeightRatioEndPointRange = new Vector2(0.75f, 1.25f);
		public Vector2 RadiusDeltaRange = Vector2.zero;
		public Vector2 HeightRatioDeltaRange = Vector2.zero;
	}
}
