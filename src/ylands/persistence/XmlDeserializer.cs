/*
 * Delegate signature for reading an object from an XmlReader using a Context.
 */
using System.Xml;

namespace ylands.persistence
{
	public delegate object XmlDeserializer(XmlReader reader, Context context);
}
