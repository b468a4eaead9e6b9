/*
 * Checks the definition text format from two sides. A DurabilityLoss written into an XML element
 * reads back equal. XmlUtil.Decode parses dot-decimal floats and semicolon-separated vectors the
 * same under a German culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using UnityEngine;
using ylands;
using Xunit;

[Collection("Engine")]
public class DefinitionFormatTests
{
    [Fact]
    public void DurabilityLossReadsBackWhatItWrites()
    {
        var loss = new DurabilityLoss { Type = DurabilityLossType.PERCENTAGE_OF_MAX, Value = 15 };

        var text = new StringWriter();
        // Write goes inside a wrapper element, so the reader below can step into it and hand Read
        // only the content.
        using (var writer = XmlWriter.Create(text))
        {
            writer.WriteStartElement("loss");
            DurabilityLoss.Write(writer, loss);
            writer.WriteEndElement();
        }

        using (var reader = XmlReader.Create(new StringReader(text.ToString())))
        {
            reader.ReadStartElement("loss");
            // Both Type and Value must come through the text for the two to be equal.
            Assert.Equal(loss, DurabilityLoss.Read(reader));
        }
    }

    // Definition values are written with dot decimals; they read the same on a machine whose locale uses a decimal comma.
    [Fact]
    public void DotDecimalValuesReadTheSameUnderACommaLocale()
    {
        string root = Path.Combine(Path.GetTempPath(), "DefinitionFormat" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "Definitions"));
        // OneTimeInit is given an empty isoladefs.xsd in the test's own Resources folder.
        File.WriteAllText(Path.Combine(root, "Definitions", "isoladefs.xsd"), "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"/>");
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Resources.Folders.Add(root);
        try
        {
            XmlUtil.OneTimeInit();
            // The culture changes only after init, so just Decode runs under de-DE. There the
            // comma is the decimal mark, so a culture-sensitive parse of "1.5" would not give 1.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

            Assert.Equal(1.5f, XmlUtil.Decode("1.5", typeof(float)));
            // The vector's parts are separated by semicolons: "1.5;2;-0.25" gives (1.5, 2, -0.25).
            Assert.Equal(new Vector3(1.5f, 2f, -0.25f), XmlUtil.Decode("1.5;2;-0.25", typeof(Vector3)));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Resources.Folders.Remove(root);
            Directory.Delete(root, true);
        }
    }
}
