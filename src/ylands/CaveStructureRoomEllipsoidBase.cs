/*
 * Base of the ellipsoid-like room definitions: floor and ceiling noise with multiplier ranges,
 * width, depth and height ranges, and an abstract CreateShape each subclass fills with its own
 * runtime shape built from a center, radiuses and wall thickness.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands {
	public abstract class CaveStructureRoomEllipsoidBase : CaveStructureShape {
		[ReferenceEditor]
		[SerializeAsReference]
		public YNoise FloorNoise;
		public Vector2 FloorNoiseMultiplierRange = new Vector2(3f, 5f);
		[ReferenceEditor]
		[SerializeAsReference]
		public YNoise CeilingNoise;
		public Vector2 CeilingNoiseMultiplierRange = new Vector2(3f, 5f);
		public Vector2 WidthRange = new Vector2(12, 32);
		public Vector2 DepthRange = new Vector2(12, 32);
		public Vector2 HeightRange = new Vector2(8, 12);

		public abstract CaveEllipsoidBase CreateShape(Vector3 center, Vector3 radiuses, float wallTransitionThickness);
	}
}
