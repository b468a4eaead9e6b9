/*
 * Vein placement condition: a height range defaulting to -9999..9999, and allowed biotopes, empty
 * by default.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	[DataVersion(0)]
	public class VeinCondition
	{
		public Vector2 Height;
		[ReferenceEditor(Target = RAT.Prototype)]
		[SerializeAsReference(Target = RAT.Prototype)]
		public Biotope[] Biotopes;

		public VeinCondition ()
		{
			this.Height = new Vector2 (-9999, 9999);
			this.Biotopes = new Biotope[0];
		}
	}
}
