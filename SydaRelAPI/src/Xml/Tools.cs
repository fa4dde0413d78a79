/*
 * Builders of small XmlDocument results. One makes an "error" element carrying a comment
 * attribute. The others make "item" elements with name and value attributes from each dictionary
 * entry, writing nulls as empty strings.
 */
using System.Xml;
using System.Collections;
namespace SydaRel.API.Xml {
	public class Tools {
		public static XmlDocument ErrorXml(string comment) {
			XmlDocument doc= new XmlDocument(); 
			XmlElement error= doc.AppendChild(doc.CreateElement("error")) as XmlElement;
			error.SetAttribute("comment", comment);
			return doc;
		}
		public static void AppendDictionaryNodes(XmlElement root, IDictionary c) {
			foreach(DictionaryEntry de in c) {
				// Items are created through the root's OwnerDocument, so root must already belong
				// to a document.
				XmlElement item= root.OwnerDocument.CreateElement("item");
				root.AppendChild(item);
				item.SetAttribute("name", de.Key== null? "": de.Key.ToString());
				item.SetAttribute("value", de.Value== null? "": de.Value.ToString());
			}
		}
		public static XmlDocument DictionaryXml(string rootElementName, IDictionary c) {
			XmlDocument doc= new XmlDocument(); 
			XmlElement root= doc.AppendChild(doc.CreateElement(rootElementName)) as XmlElement;
			AppendDictionaryNodes(root, c);
			return doc;
		}
	}
}
