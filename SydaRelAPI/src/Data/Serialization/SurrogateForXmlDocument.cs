/*
 * Serializes an XmlDocument as its outer XML string under the name "content" and, on
 * deserialization, rebuilds a new XmlDocument from that string.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace SydaRel.API.Data.Serialization
{
	public class SurrogateForXmlDocument : ISerializationSurrogate
	{
		const string XmlDocumentSerializationStringPropertyName = "content";

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			if(obj!=null) info.AddValue(XmlDocumentSerializationStringPropertyName, ((XmlDocument) obj).OuterXml);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			string outerXml = info.GetValue(XmlDocumentSerializationStringPropertyName, typeof(string)) as string;
			if(outerXml==null) return null;

			XmlDocument doc= new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the text is
			// parsed.
			doc.XmlResolver = null;
			doc.LoadXml(outerXml);
			return doc;
		}
		
	}
}
