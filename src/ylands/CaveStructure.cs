/*
 * A cave definition that holds the passage rule cave generation starts from, plus a joint data
 * structure choice that defaults to Stack. Other data refers to it by reference under the
 * CAVE_STRUCTURE type.
 */
using System;
using UnityEngine;
using ylands.persistence;
using System.Collections.Generic;

namespace ylands {
	[DataVersion(0)]
	public sealed class CaveStructure : DataDefinition {
		[ReferenceEditor]
		[SerializeAsReference]
		public CaveStructurePassageRule StartRule;

		public CaveJointDataStructure JointDataStructureType = CaveJointDataStructure.Stack;

		#region Data
		public sealed override DataDefinitionType Type { get { return DataDefinitionType.CAVE_STRUCTURE; } }

		private static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
			var refAttr = pa as SerializeAsReferenceAttribute;
			if(refAttr != null) {
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.CAVE_STRUCTURE);
			}

			// Only SerializeAsReference bindings get a codec here; any other binding raises an
			// exception naming its type.
			throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}
		#endregion
	}
}
