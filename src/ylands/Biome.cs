/*
 * Defines a biome as a data definition with a default biotope and an array of further biotopes,
 * both stored as references. It also declares an attribute type that adds nothing to
 * ReferenceEditorAttribute.
 */
using System;
using ylands.persistence;

namespace ylands
{
    [DataVersion(0)]
    public class Biome : DataDefinition
    {
        /// <summary>
        /// Returns the stored Name unchanged. No translation lookup happens here.
        /// </summary>
        public string GetTranslatableName()
        {
            return Name;
        }

        [SerializeAsReference, ReferenceEditor]
        public Biotope DefaultBiotop;

        [SerializeAsReference(Target = RAT.Value), ReferenceEditor(Target = RAT.Value)]
        public Biotope[] Biotopes;

        /// <summary>
        /// Fields bound with SerializeAsReference are written as references to BIOME definitions,
        /// and any other binding throws.
        /// </summary>
        protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
        {
            if (pa is SerializeAsReferenceAttribute)
            {
                return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.BIOME);
            }
            else
            {
                throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
            }
        }

        public sealed override DataDefinitionType Type
        {
            get { return DataDefinitionType.BIOME; }
        }
    }


	public class BiomeIDAttribute : ReferenceEditorAttribute
	{
		
	}
}
