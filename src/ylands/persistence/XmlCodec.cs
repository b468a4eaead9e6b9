/*
 * Pairs one type's XML writer delegate with its matching reader delegate.
 */
namespace ylands.persistence
{
	public struct XmlCodec
	{
		public XmlSerializer Writer;
		public XmlDeserializer Reader;

		public XmlCodec(XmlDeserializer reader, XmlSerializer writer)
		{
			Writer = writer;
			Reader = reader;
		}
	}
}
