using System.Xml;
using System.Xml.XPath;

namespace Zalrirel
{
    /// <summary>
    /// Reads single values from an XML file by XPath. A file that is not XML reads as empty.
    /// </summary>
    public class XPathReader
    {
        private readonly XPathNavigator _Nav;

        public XPathReader(string filename)
        {
            try
            {
                _Nav = new XPathDocument(filename).CreateNavigator();
            }
            catch (XmlException)
            {
            }
        }

        /// <summary>
        /// The text of the first node the path selects, or "" when it selects none.
        /// </summary>
        public string GetValue(string xpath)
        {
            return _Nav?.SelectSingleNode(xpath)?.Value ?? "";
        }

        /// <summary>
        /// The node's text as an integer, or 0 when it is missing or not a number.
        /// </summary>
        public int GetValueAsInt(string xpath)
        {
            int.TryParse(GetValue(xpath), out int value);
            return value;
        }
    }
}
