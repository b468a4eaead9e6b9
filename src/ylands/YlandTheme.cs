/*
 * Data definition for a yland theme at data version 0, listing its valid biome areas as
 * references. Its custom XML codec handles only reference bindings and throws for any other
 * binding.
 */
using System;

namespace ylands
{
	[DataVersion(0)]
	public class YlandTheme : DataDefinition
	{
		public const int DefaultYlandThemeID = 1;

		[SerializeAsReference(Target = RAT.Elements), ReferenceEditor(Target = RAT.Elements)]
		public BiomeArea[] ValidBiomes;
		
		protected static ylands.persistence.XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			if (pa is SerializeAsReferenceAttribute)
				return MakeReferenceXmlCodec(DataDefinitionType.YLAND_THEME);
			
			throw new Exception($"no codec for binding of type {pa.GetType()}");
		}

		public sealed override DataDefinitionType Type { get { return DataDefinitionType.YLAND_THEME; } }
    }
}
