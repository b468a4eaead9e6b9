/*
 * Base of the passage definitions, adding the length range that CaveStructurePassage draws from or
 * clamps to.
 */
using UnityEngine;

namespace ylands {
	public abstract class CaveStructurePassageShape : CaveStructureShape {
		public Vector2 LengthRange = new Vector2(10.0f, 20.0f);
	}
}
