/*
 * Holds a ChargeLossType paired with a byte amount, with value equality over both fields and XML
 * conversion as a "type" element holding the enum name followed by a "value" element holding the
 * number. The two static delegates pass Write and Read to an XmlCodec.
 */
#undef DEVELOPMENT_BUILD
#undef DEBUG
using UnityEngine;
using System;
using System.Xml;
using LitJson;
using ylands.persistence;

namespace ylands
{
    [DataVersion(-1)]
    public struct ChargeLoss : IEquatable<ChargeLoss>
    {
        public ChargeLossType Type;
        public byte           Value;

        public override bool Equals(object obj)
        {
            if (obj is ChargeLoss) { return Equals((ChargeLoss) obj); }
            return false;
        }

        /// <summary>
        /// Both fields must match; the == and != operators route through here.
        /// </summary>
        public bool Equals(ChargeLoss dl) { return Value == dl.Value && Type == dl.Type; }

        public static bool operator==(ChargeLoss a, ChargeLoss b) { return a.Equals(b); }

        public static bool operator!=(ChargeLoss a, ChargeLoss b) { return !(a == b); }

        static XmlSerializer   ser = (object obj, XmlWriter writer) => Write(writer, (ChargeLoss) obj);
        static XmlDeserializer des = (XmlReader reader, Context _) => Read(reader);

        private static XmlCodec GetCustomXmlCodec()
        {
            return new XmlCodec {Writer = ser, Reader = des};
        }

        public static void Write(XmlWriter writer, ChargeLoss dl)
        {
            writer.WriteSingleValueElem("type", dl.Type.ToString());
            writer.WriteSingleValueElem("value", dl.Value.ToString());
        }

        public static ChargeLoss Read(XmlReader reader)
        {
            ChargeLoss dl = new ChargeLoss();
            // Read takes the elements in sequence, so they must arrive in the order Write emits
            // them: type first, then value.
            string tn = reader.ReadElementContentAsString();
            dl.Type = EnumUtil.FromName<ChargeLossType>(tn);
            // Write emits the byte as decimal text, so reading it as an int and narrowing gives
            // back the same value.
            dl.Value = (byte)reader.ReadElementContentAsInt();
            return dl;
        }
    }
}
