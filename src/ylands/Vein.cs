/*
 * Data definition combining a voxel type, a cave-structure shape, a location and a condition; the
 * voxel and shape are stored as references.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands {
	[DataVersion (0)]
	public class Vein : DataDefinition {
		[SerializeAsReference, ReferenceEditor]
		public Voxel VeinType;
		[SerializeAsReference, ReferenceEditor]
		public CaveStructure VeinShape;
		public BiomePieceLocation Location;
		public VeinCondition Condition;
		
		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
			if (pa is SerializeAsReferenceAttribute) {
				return MakeReferenceXmlCodec(DataDefinitionType.VEIN);
			}
			// Any binding other than SerializeAsReference has no codec and throws.
			throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}
		
		public override DataDefinitionType Type {
			get { return DataDefinitionType.VEIN; }
		}
		
	}
}
