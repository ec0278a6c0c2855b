// Stand-in for WinRT Windows.Data.Xml.Dom (the toast's XML document), handed on to System.Xml.
using System.Collections.Generic;
using System.Linq;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        object NodeValue { get; set; }
        XmlNamedNodeMap Attributes { get; }
        IXmlNode AppendChild(IXmlNode newChild);
    }

    internal class XmlNode : IXmlNode
    {
        internal readonly System.Xml.XmlNode Node;

        internal XmlNode(System.Xml.XmlNode node)
        {
            Node = node;
        }

        public object NodeValue
        {
            get => Node.Value;
            set => Node.Value = value?.ToString();
        }

        public XmlNamedNodeMap Attributes => Node.Attributes == null ? null : new XmlNamedNodeMap(Node.Attributes);

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            Node.AppendChild(((XmlNode)newChild).Node);
            return newChild;
        }
    }

    public class XmlNamedNodeMap
    {
        private readonly System.Xml.XmlAttributeCollection _attributes;

        internal XmlNamedNodeMap(System.Xml.XmlAttributeCollection attributes)
        {
            _attributes = attributes;
        }

        public IXmlNode GetNamedItem(string name)
        {
            var attribute = _attributes[name];
            return attribute == null ? null : new XmlNode(attribute);
        }
    }

    public class XmlDocument
    {
        private readonly System.Xml.XmlDocument _document = new System.Xml.XmlDocument();

        /// <summary>
        /// WinRT's XmlDocument has a public constructor and is filled through LoadXml. Here one can
        /// only be made from XML text, as the toast templates do.
        /// </summary>
        internal XmlDocument(string xml)
        {
            _document.LoadXml(xml);
        }

        public IReadOnlyList<IXmlNode> GetElementsByTagName(string tagName)
        {
            return _document.GetElementsByTagName(tagName).Cast<System.Xml.XmlNode>().Select(node => (IXmlNode)new XmlNode(node)).ToList();
        }

        public IXmlNode CreateTextNode(string data)
        {
            return new XmlNode(_document.CreateTextNode(data));
        }
    }
}
