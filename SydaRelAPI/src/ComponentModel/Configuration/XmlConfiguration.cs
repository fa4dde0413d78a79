/*
 * Loads one XML document, either a .config file named after the running executable or a given
 * file, and turns its root/list entries into arrays of attribute dictionaries. The parameterless
 * constructor leaves the document empty when that .config file does not exist. GetList then finds
 * every list element with the requested name and collects one dictionary per item child. Current
 * is a shared default instance, built from the executable's .config file when the class is first
 * used.
 */
using System.Xml;
using System.Collections.Specialized;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace SydaRel.API.ComponentModel.Configuration
{
    public class XmlConfiguration
    {
        XmlDocument doc = new XmlDocument();
        public XmlConfiguration()
        {
            // With no resolver, external resources that the document refers to are not fetched
            // while it loads.
            doc.XmlResolver = null;
            string configFullPath = Application.ExecutablePath + ".config";
            if (File.Exists(configFullPath))
            {
                doc.Load(configFullPath);
            }
        }
        public XmlConfiguration(string fileName)
        {
            doc.XmlResolver = null;
            // Load throws if the file is missing or is not well-formed XML.
            doc.Load(fileName);
        }

        /// <summary>
        /// Items from all lists with a matching name are joined in document order, and the result
        /// is an empty array when none match. StringDictionary stores its keys in lower case, so
        /// attribute names lose their casing.
        /// </summary>
        public StringDictionary[] GetList(string name)
        {
            ArrayList result = new ArrayList();
            foreach (XmlElement list in doc.SelectNodes("root/list"))
            {
                if (list.GetAttribute("name") != name)
                    continue;
                foreach (XmlElement el in list.SelectNodes("item"))
                {
                    StringDictionary dict = new StringDictionary();
                    foreach (XmlAttribute att in el.Attributes)
                        dict.Add(att.Name, att.Value);
                    result.Add(dict);
                }
            }
            return result.ToArray(typeof(StringDictionary)) as System.Collections.Specialized.StringDictionary[];
        }

        public static XmlConfiguration Current = new XmlConfiguration();
    }
}
