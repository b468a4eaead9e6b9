/*
 * Data definition for a particle effect with an optional particle prefab; its custom XML codec
 * supports only reference bindings.
 */
using ylands.persistence;
using System;
using JetBrains.Annotations;

namespace ylands
{
	[DataVersion(0)]
	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	public sealed class ParticleEffect : DataDefinition
	{
		[OptionalEditor]
		public PrefabReference Particle;

		private static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			if (pa is SerializeAsReferenceAttribute)
			{
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.PARTICLE_EFFECT);
			}

			// Any other binding attribute is rejected with an exception that names its type.
			throw new Exception($"no codec for binding of type {pa.GetType()}");
		}

		public sealed override DataDefinitionType Type
		{
			get { return DataDefinitionType.PARTICLE_EFFECT; }
		}
	}
}
