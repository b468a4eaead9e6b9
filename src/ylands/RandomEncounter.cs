/*
 * Data definition for a random encounter: its theme, allowed biome areas, uniqueness and size
 * flags, and the candidate blueprints with their placement rules.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	[DataVersion(0)]
	public sealed class RandomEncounter : DataDefinition
	{
		/// <summary>
		/// Only reference bindings get a codec, one that resolves random encounter references; any
		/// other binding type throws.
		/// </summary>
		private static ylands.persistence.XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			if (pa is SerializeAsReferenceAttribute) {
				return MakeReferenceXmlCodec(DataDefinitionType.RANDOM_ENCOUNTER);
			}
			throw new Exception($"no codec for binding of type {pa.GetType()}");
		}

		public sealed override DataDefinitionType Type => DataDefinitionType.RANDOM_ENCOUNTER;

		[SerializeAsReference, ReferenceEditor]
		public YlandTheme Theme;
		[SerializeAsReference(Target = RAT.BiomeArea), ReferenceEditor(Target = RAT.BiomeArea)]
		public BiomeArea[] ValidBiomes;
		public bool Unique = false;
		public bool Big = false;
		public BlueprintWithRules[] Blueprints;
	}
}
