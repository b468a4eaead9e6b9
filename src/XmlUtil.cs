/*
 * Loads XML definition assets with schema validation and keeps string codecs for a few value
 * types. OneTimeInit builds a validating reader configuration from a schema asset. It also fills
 * two dictionaries, keyed by a type's full name, with text readers and writers. _DefStringReader,
 * and ParseXMLCommon through it, call OneTimeInit first, so every definition reader they return
 * validates against that schema. Encode and Decode look up those dictionaries. The forward-only
 * helpers (AdvanceTo, AdvancePast, ReadContent and others) let loaders move a reader from element
 * to element while skipping text and whitespace nodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;

using UnityEngine;

using Base;
using Base.Assets;

public static class XmlUtil
{
#region MAIN API
    /// <summary>
    /// Asset path passed to AssetManager.Load in OneTimeInit; the loaded text becomes the
    /// validation schema.
    /// </summary>
    public const string Schema = "Definitions/isoladefs";

    /// <summary>
    /// Each call creates a new reader over the string. Validation events go to ValidationCB, so a
    /// schema violation surfaces as an exception while the caller reads.
    /// </summary>
    public static XmlReader _DefStringReader(string xmlstring)
    {
        OneTimeInit();
        return XmlReader.Create(new StringReader(xmlstring), ICFG);
    }

    /// <summary>
    /// The writer is looked up by the object's runtime full type name, so a derived type does not
    /// use its base type's codec, and o must not be null. The dictionaries are filled only through
    /// OneTimeInit or SetPrimitiveCodec, and until then every call throws.
    /// </summary>
    public static string Encode(object o)
    {
        Writer writer;
        if (!m_Writers.TryGetValue(o.GetType().FullName, out writer)) {
            throw new Exception("No codec for: " + o.GetType().FullName);
        }
        return writer(o);
    }

    /// <summary>
    /// Non-throwing variant: when no writer is registered, cv stays null and the result is false.
    /// </summary>
    public static bool Encode(object o, out string cv)
    {
        cv                 = null;
        Writer writer;
        if (!m_Writers.TryGetValue(o.GetType().FullName, out writer)) {
            return false;
        }
        cv                 = writer(o);
        return true;
    }

    /// <summary>
    /// type is a full type name such as System.Single; a null name is rejected with the same
    /// exception as an unknown one.
    /// </summary>
    public static object Decode(string value, string type)
    {
        Reader reader;
        if (type == null || !m_Readers.TryGetValue(type, out reader)) {
            throw new Exception("No codec for: " + type + " - " + value);
        }
        return reader(value);
    }

    public static object Decode(string value, Type type)
    {
        return Decode(value, type.FullName);
    }

 #endregion
#region XML Helper Functions

    /// <summary>
    /// Loads every TextAsset under root except those whose name starts with an underscore, and runs
    /// loader on a fresh validating reader per asset. A failure in one asset is logged with the
    /// type and asset name and that asset is left out, so the list can be shorter than the asset
    /// count. The reader is disposed once loader returns, so loader must not keep it.
    /// </summary>
    public static List<T> ParseXMLCommon<T>(Func<XmlReader, T> loader, string root, string type) {
        var rv = new List<T>();
        foreach (var t in AssetManager.Instance.LoadAll<TextAsset>(root)) {
            if (t.name[0] == '_') {
                continue;
            }
            try {
                using (var reader = _DefStringReader(t.text)) {
                    rv.Add(loader(reader));
                }
            }
            catch (Exception e) {
                Debug.LogError("bad xml " + type + " def in '" + t.name + "'\n" + e);
            }
        }
        return rv;
    }



    /// <summary>
    /// Writes &lt;name value="val"&gt;&lt;/name&gt;; a null or empty val leaves no element at all.
    /// </summary>
    public static void AttribElement(XmlWriter writer, string name, string val) {
        if (string.IsNullOrEmpty(val)) {
            return;
        }
        writer.WriteStartElement(name);
        writer.WriteAttributeString("value", val);
        writer.WriteFullEndElement();
    }

    /// <summary>
    /// WriteFullEndElement always emits a separate end tag, even when the value is empty.
    /// </summary>
    public static void SingleValElem<T>(this XmlWriter writer, string name, T val) {
        writer.WriteStartElement(name);
        writer.WriteValue(val);
        writer.WriteFullEndElement();
    }

    public static void WriteSingleValueElem(this XmlWriter writer, string name, string value) {
        writer.WriteStartElement(name);
        writer.WriteValue(value);
        writer.WriteFullEndElement();
    }

    public static void WriteSingleValueElem(this XmlWriter writer, string name, bool value) {
        writer.WriteStartElement(name);
        writer.WriteValue(value);
        writer.WriteFullEndElement();
    }

    /// <summary>
    /// ReadElementContentAs consumes the whole element and leaves the reader on the node after it;
    /// if that is text or whitespace, the reader moves on to the next start or end tag. The result
    /// is false only when the end of input is reached while doing so.
    /// </summary>
    public static bool ReadContent<T>(this XmlReader reader, out T rv) {
        rv = (T) reader.ReadElementContentAs(typeof(T), null);
        return reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement || AdvanceToNextNodeSE(reader);
    }

    /// <summary>
    /// Same positioning as the overload above, but it returns the value and drops the end-of-input
    /// flag.
    /// </summary>
    public static T ReadContent<T>(this XmlReader reader) {
        var rv = (T) reader.ReadElementContentAs(typeof(T), null);
        if (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement) {
            AdvanceToNextNodeSE(reader);
        }
        return rv;
    }

    /// <summary>
    /// Does not move when already on a start tag of name; otherwise it reads forward and returns
    /// false at end of input. Matching uses the qualified Name, prefix included, compared exactly.
    /// </summary>
    public static bool AdvanceTo(this XmlReader reader, string name) {
        while (!IsStartOf(reader,name)) {
            if (!reader.Read()) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Always reads at least once, so it leaves the current node even if that is already an
    /// element, and stops at the next start or end tag.
    /// </summary>
    public static bool AdvanceToNextNodeSE(this XmlReader reader) {
        do {
            if (!reader.Read()) {
                return false;
            }
        } while (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement);
        return true;
    }

    /// <summary>
    /// Finds the start tag of name, then steps to its first child element or, if there is none, to
    /// the next start or end tag after it.
    /// </summary>
    public static bool AdvanceInto(this XmlReader reader, string name) {
        return reader.AdvanceTo(name) && reader.AdvanceToNextNodeSE();
    }

    /// <summary>
    /// An element written as &lt;name/&gt; produces no EndElement node, so it is never matched here
    /// and the scan continues to a later end tag of that name or to end of input.
    /// </summary>
    public static bool AdvancePast(this XmlReader reader, string name) {
        while (!IsEndOf(reader,name)) {
            if (!reader.Read()) {
                return false;
            }
        }
        return AdvanceToNextNodeSE(reader);
    }

    public static string GetAttributeOrDefault(this XmlReader reader, string name, string def=null) {
        return reader.GetAttribute(name) ?? def;
    }

    public static bool IsStartOf(this XmlReader reader, string elem) {
        return (reader.NodeType == XmlNodeType.Element) && reader.Name.Equals(elem);
    }

    public static bool IsEndOf(this XmlReader reader, string elem) {
        return (reader.NodeType == XmlNodeType.EndElement) && reader.Name.Equals(elem);
    }

#endregion
#region Private Bookkeeping

    private static bool                               ms_Inited       = false;
    private static Dictionary<string, Reader>         m_Readers       = new Dictionary<string, Reader>();
    private static Dictionary<string, Writer>         m_Writers       = new Dictionary<string, Writer>();

    /// <summary>
    /// Reader settings shared by every definition reader; null until OneTimeInit has run.
    /// </summary>
    private static XmlReaderSettings ICFG;
    private static XmlWriterSettings OCFG;

    public delegate string Writer(object obj);
    public delegate object Reader(string src);

    /// <summary>
    /// ms_Inited is set only at the end, after the schema and all five codecs are registered. A
    /// type registered through SetPrimitiveCodec before this runs would make the Add for that type
    /// throw on the duplicate key.
    /// </summary>
    public static void OneTimeInit()
    {
        if (ms_Inited)
        {
            return;
        }

        ICFG                    = new XmlReaderSettings();
        // ProcessInlineSchema and ProcessSchemaLocation also let a document bring schemas of its
        // own, and ReportValidationWarnings routes warnings to ValidationCB as well.
        ICFG.ValidationType     = ValidationType.Schema;
        ICFG.ValidationFlags    |= XmlSchemaValidationFlags.ProcessInlineSchema;
        ICFG.ValidationFlags    |= XmlSchemaValidationFlags.ProcessSchemaLocation;
        ICFG.ValidationFlags    |= XmlSchemaValidationFlags.ReportValidationWarnings;
        
        var eh                   = new ValidationEventHandler(ValidationCB); // alloc
        ICFG.ValidationEventHandler += eh;
        
        OCFG                    = new XmlWriterSettings();
        OCFG.Indent             = true;

        var schemaAsset = AssetManager.Instance.Load(Schema) as TextAsset;
        AddSchema(schemaAsset.text);
        // Float and Vector3 text uses the invariant culture's dot decimals, whatever the locale.
        SetPrimitiveCodec<int>(x => int.Parse(x), x => x.ToString());
        SetPrimitiveCodec<float>(x => float.Parse(x, CultureInfo.InvariantCulture), x => ((float)x).ToString(CultureInfo.InvariantCulture));
        SetPrimitiveCodec<bool>(x => bool.Parse(x), x => x.ToString());
        // Vector3 text is three semicolon-separated values with four decimals: (1, 2.5, -3)
        // becomes "1.0000;2.5000;-3.0000", and reading splits on ';' and parses the first three
        // tokens.
        SetPrimitiveCodec<Vector3>(
            x => { var tokens = x.Split(';'); return new Vector3(float.Parse(tokens[0], CultureInfo.InvariantCulture), float.Parse(tokens[1], CultureInfo.InvariantCulture), float.Parse(tokens[2], CultureInfo.InvariantCulture)); },
            x => { var vec = (Vector3)x; return string.Format(CultureInfo.InvariantCulture, "{0:0.0000};{1:0.0000};{2:0.0000}", vec.x, vec.y, vec.z); });
        SetPrimitiveCodec<string>(x => x, x => x as string);
        
        ms_Inited                = true;
    }

#endregion
#region Internal helpers

    /// <summary>
    /// Dictionary.Add throws ArgumentException when the type's full name already has a codec, so
    /// each type can be registered only once.
    /// </summary>
    public static void SetPrimitiveCodec<T>(Reader read, Writer write)
    {
        m_Writers.Add(typeof(T).FullName, write);
        m_Readers.Add(typeof(T).FullName, read);
    }

    /// <summary>
    /// Adds to ICFG's schema set, so OneTimeInit must already have created ICFG. A null XmlResolver
    /// keeps external references in the schema text from being fetched.
    /// </summary>
    public static void AddSchema(string schametext)
    {
        if (eh == null){
            eh                   = new ValidationEventHandler(ValidationCB); // alloc
        }
        var handler = eh;
        var mr      = new StringReader(schametext);
        var txr     = new XmlTextReader(mr);
        txr.XmlResolver = null;

        ICFG.Schemas.Add(XmlSchema.Read(txr, handler));
    }

    /// <summary>
    /// Every validation event throws: errors get one message prefix and everything else, the
    /// warnings enabled by ReportValidationWarnings, gets the other. A warning therefore stops
    /// loading just as an error does.
    /// </summary>
    private static void ValidationCB(object sender, ValidationEventArgs args)
    {
        if (args.Severity == XmlSeverityType.Error)
        {
            throw new Exception("XML Validation Error: " + args.Message);
        }

        throw new Exception("XML Missing Schema: " + args.Message);
    }
    static ValidationEventHandler eh;
#endregion
}
