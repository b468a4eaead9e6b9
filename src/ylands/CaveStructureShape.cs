/*
 * Root of every cave shape definition, carrying wall transition, wall noise and floor range
 * settings shared by passages and rooms. Subclasses supply GenerateCaveShape, which returns a new
 * runtime shape each call, and all of them are referenced as CAVE_SHAPE.
 */
using ylands.persistence;
using System;
using UnityEngine;

namespace ylands {
	[DataVersion(0)]
	public abstract class CaveStructureShape : DataDefinition {
		public Vector2 WallTransitionThicknessRange = new Vector2(1, 1);
		[ReferenceEditor]
		[SerializeAsReference]
		public YNoise WallNoise;
		public Vector2 FloorSmoothMutliplierRange = new Vector2(0.1f, 0.1f);
		public Vector2 FloorPavementDistanceFromWallsRange = new Vector2(0.75f, 0.75f);

		#region Code
		internal abstract CaveShape GenerateCaveShape();
		#endregion

		#region Data
		/// <summary>
		/// Only SerializeAsReference bindings are handled; any other binding throws with its type
		/// in the message.
		/// </summary>
		private static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
			var refAttr = pa as SerializeAsReferenceAttribute;
			if(refAttr != null) {
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.CAVE_SHAPE);
			}

			throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}
		public sealed override DataDefinitionType Type { get { return DataDefinitionType.CAVE_SHAPE; } }
		#endregion
	}
}
