using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zalrirel
{
    /// <summary>
    /// Sections of key/value pairs from the map's &lt;KeyValues&gt; element, read as
    /// &lt;Section Name=".."&gt;&lt;Item Key=".." Value=".."/&gt;&lt;/Section&gt;. A full key is
    /// "Section.Key", split at its last dot, so "Web.CloudAddress.Address" is the Address item of
    /// the Web.CloudAddress section.
    /// </summary>
    public class KeyValues : IXmlSerializable
    {
        public Dictionary<string, NameValueCollection> Config { get; } = new Dictionary<string, NameValueCollection>();

        /// <summary>
        /// The item's value, or null when the section or the item is missing.
        /// </summary>
        public string this[string key]
        {
            get
            {
                int dot = key.LastIndexOf('.');
                if (dot < 0 || !Config.ContainsKey(key.Substring(0, dot)))
                    return null;
                return Config[key.Substring(0, dot)][key.Substring(dot + 1)];
            }
        }

        public bool Exists(string key)
        {
            return this[key] != null;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var root = (XElement)XNode.ReadFrom(reader);
            foreach (var section in root.Elements("Section"))
            {
                var items = new NameValueCollection();
                foreach (var item in section.Elements("Item"))
                    items[(string)item.Attribute("Key")] = (string)item.Attribute("Value");
                Config[(string)section.Attribute("Name")] = items;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var section in Config)
            {
                writer.WriteStartElement("Section");
                writer.WriteAttributeString("Name", section.Key);
                foreach (string key in section.Value.AllKeys)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("Key", key);
                    writer.WriteAttributeString("Value", section.Value[key]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
    }
}
