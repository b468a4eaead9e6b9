/*
 * Delegate signature for writing a given object to an XmlWriter.
 */
using System.Xml;

namespace ylands.persistence
{
	public delegate void XmlSerializer(object obj, XmlWriter writer);
}
