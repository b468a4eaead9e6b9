/*
 * Writes an object as an <object> element carrying its runtime type name and reads it back, with
 * stream, file and string entry points and a deep-copy helper built on the same round trip. Codecs
 * for the content come from XmlCodecRegistry. When reading, Context turns stored type names into
 * runtime types. Reader and writer settings are built once in the static constructor.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;


namespace ylands.persistence
{
    public static class XmlPersistence
    {
        public static readonly XmlReaderSettings ReaderSettings;
        public static readonly XmlWriterSettings WriterSettings;
        public static readonly XmlWriterSettings NoDeclarationWriter;
        public static readonly XmlReaderSettings ChunkedReader;

        /// <summary>
        /// The type attribute is read before ReadStartElement because attributes are reachable only
        /// while the reader is on the start tag. A missing attribute means a null object with no
        /// content, so the end tag is expected directly.
        /// </summary>
        public static object ReadObject(XmlReader reader, Context context) {
            var type = reader.GetAttribute("type");
            reader.ReadStartElement();
            object obj = null;
            if (type != null) {
                var realtype = context.MapToRuntimeType(type);
                if (realtype == null) {
                    throw new Exception("Invalid runtime type: " + type);
                }
                obj = XmlCodecRegistry.GetCodec(realtype).Reader(reader, context);
            }
            reader.ReadEndElement();
            return obj;
        }

        /// <summary>
        /// A null object still yields &lt;object&gt;&lt;/object&gt;. WriteFullEndElement writes the
        /// explicit end tag that ReadEndElement in ReadObject expects, since a self-closing
        /// &lt;object/&gt; has no EndElement node.
        /// </summary>
        public static void WriteObject(object obj, XmlWriter writer) {
            writer.WriteStartElement("object");
            if (obj != null) {
                Type type = obj.GetType();
                writer.WriteAttributeString("type", type.FullName);
                XmlCodecRegistry.GetCodec(type).Writer(obj, writer);
            }
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Round trip through memory: the writer is disposed, and so flushed, inside
        /// WriteObjectAsSream before the stream is rewound. A null context defaults to
        /// Context(null, null).
        /// </summary>
        public static T CloneViaSerialization<T>(T obj, Context context=null) {
            context = context ?? new Context(null, null);
            using (var stream = new MemoryStream()) {
                WriteObjectAsSream(obj, stream);
                stream.Position = 0;
                return (T)ReadStreamAsObject(stream, context);
            }
        }

        public static void WriteObjectAsSream(object obj, Stream stream) {
            // Disposing the writer leaves the stream open, because these settings keep CloseOutput
            // at its default of false.
            using (var writer = XmlWriter.Create(stream, WriterSettings)) {
                WriteObject(obj, writer); 
            }
        }
        public static object ReadStreamAsObject(Stream stream, Context context) {
            using (var reader = XmlReader.Create(stream, ReaderSettings)) {
                // MoveToContent skips the declaration and whitespace, so ReadObject starts on the
                // root element.
                reader.MoveToContent();
                return ReadObject(reader, context);
            }
        }

        public static void WriteObjectAsFile(object obj, string path) {
            using (var writer = XmlWriter.Create(path, WriterSettings)) {
                WriteObject(obj, writer);
            }
        }
        public static object ReadFileAsObject(string path, Context context) {
            using (var reader = XmlReader.Create(path, ReaderSettings)) {
                reader.MoveToContent();
                return ReadObject(reader, context);
            }
        }

        public static object ReadStringAsObject(string str, Context context) {
            using (var reader = XmlReader.Create(new StringReader(str), ReaderSettings)) {
                reader.MoveToContent();
                return ReadObject(reader, context);
            }
        }

        static XmlPersistence() {
            ReaderSettings                  = new XmlReaderSettings();
            // Ignoring whitespace keeps the indentation written under WriterSettings from
            // appearing as nodes between elements.
            ReaderSettings.IgnoreWhitespace = true;

            WriterSettings        = new XmlWriterSettings();
            WriterSettings.Indent = true;

            NoDeclarationWriter                     = new XmlWriterSettings();
            NoDeclarationWriter.OmitXmlDeclaration  = true;

            ChunkedReader                     = new XmlReaderSettings();
            // Fragment conformance accepts several top-level elements in one input.
            ChunkedReader.ConformanceLevel    = ConformanceLevel.Fragment;
            ChunkedReader.IgnoreWhitespace    = true;
        }
    }
}
