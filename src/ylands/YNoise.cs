/*
 * Defines a NOISE-type data definition that holds a noise factory, along with an empty
 * ReferenceEditorAttribute subclass for noise ids.
 */
using System;
using UnityEngine;

namespace ylands
{
    [DataVersion(0)]
    public class YNoise : DataDefinition
    {
        public static readonly AssetID DefaultCaveWallNoise = new AssetID(2);
        /// <summary>
        /// The Noise function
        /// </summary>
        public global::INoiseFactory Noise;

        public override DataDefinitionType Type
        {
            get { return DataDefinitionType.NOISE; }
        }

        /// <summary>
        /// Only SerializeAsReferenceAttribute bindings get a codec, a reference codec for NOISE;
        /// any other binding throws with the attribute's type name.
        /// </summary>
        protected static ylands.persistence.XmlCodec GetCustomXmlCodec(
            SerializationBindingAttribute pa)
        {
            if (pa is SerializeAsReferenceAttribute)
            {
                return MakeReferenceXmlCodec(DataDefinitionType.NOISE);
            }
            throw new Exception(MiscExtensions.Fmt(
                "no codec for binding of type {0}", pa.GetType()));
        }
    }

    public class NoiseIDAttribute : ReferenceEditorAttribute
    {
        public NoiseIDAttribute()
        {
        }
    }
}
