/*
 * Abstract base for the cave pieces a passage rule can place. Each subclass turns an incoming
 * joint into shapes and returns the exit joints that generation continues from, with an empty list
 * meaning nothing was placed. The two danger fields are added to the incoming joint's danger and
 * to the exits' danger by the subclasses.
 */
using System;
using ylands.persistence;
using System.Collections.Generic;

namespace ylands {
	[DataVersion(0)]
	public abstract class CaveStructurePart : DataDefinition {
		public int MaxCountPerCave = int.MaxValue;
		public float AddDangerFactorAtStart = 0;
		public float AddDangerFactorAtEnd = 0;

		#region Code
		internal abstract List<CaveJoint> GenerateShapesAndExitJoints(CaveJoint joint, CaveStructurePassageRule nextRule, FastRandom rnd, CaveGenerationData caveGenerationData);
		#endregion

		#region Data
		/// <summary>
		/// Parts are always referenced as CAVE_STRUCTURE_PART; any binding other than
		/// SerializeAsReference throws.
		/// </summary>
		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
			var refAttr = pa as SerializeAsReferenceAttribute;
			if(refAttr != null) {
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.CAVE_STRUCTURE_PART);
			}

			throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}
		public sealed override DataDefinitionType Type { get { return DataDefinitionType.CAVE_STRUCTURE_PART; } }
		#endregion
	}
}
