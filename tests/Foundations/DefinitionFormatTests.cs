using System.IO;
using System.Xml;
using ylands;
using Xunit;

public class DefinitionFormatTests
{
    [Fact]
    public void DurabilityLossReadsBackWhatItWrites()
    {
        var loss = new DurabilityLoss { Type = DurabilityLossType.PERCENTAGE_OF_MAX, Value = 15 };

        var text = new StringWriter();
        using (var writer = XmlWriter.Create(text))
        {
            writer.WriteStartElement("loss");
            DurabilityLoss.Write(writer, loss);
            writer.WriteEndElement();
        }

        using (var reader = XmlReader.Create(new StringReader(text.ToString())))
        {
            reader.ReadStartElement("loss");
            Assert.Equal(loss, DurabilityLoss.Read(reader));
        }
    }
}
