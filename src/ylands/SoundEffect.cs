/*
 * A data definition that holds one optional AudioReference and reports its type as SOUND_EFFECT.
 */
using System;
using Bolt;
using ylands.persistence;

namespace ylands
{
    [DataVersion(0)]
    public sealed class SoundEffect : DataDefinition
    {
        [OptionalEditor(Name = "Sound")]
        public AudioReference Sound;

        public SoundEffect() {}

        private static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
        {
            // Only reference bindings get a codec, which refers to a SOUND_EFFECT definition. Any
            // other binding type throws an exception naming that type.
            if (pa is SerializeAsReferenceAttribute)
                return MakeReferenceXmlCodec(DataDefinitionType.SOUND_EFFECT);
            else throw new Exception(MiscExtensions.Fmt("no codec for binding of type {0}", pa.GetType()));
        }

        public sealed override DataDefinitionType Type
        {
            get { return DataDefinitionType.SOUND_EFFECT; }
        }
    }
}
