// Stands in for agsXMPP's XML DOM (agsXMPP.Xml.Dom.Element, ElementList) of the AG-Software agsXMPP SDK,
// which no package registry serves. Written from GroupOffice's callers: an element of the XMPP stream,
// read as its tag name, attributes, text and children; ToString() gives the element's XML.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace agsXMPP.Xml.Dom
{
    public class Element
    {
        internal readonly XElement mNode;

        internal Element(XElement node)
        {
            mNode = node;
        }

        public string TagName
        {
            get { return mNode.Name.LocalName; }
        }

        public string Prefix
        {
            get { return mNode.GetPrefixOfNamespace(mNode.Name.Namespace); }
        }

        public virtual string Value
        {
            get { return mNode.Value; }
        }

        public ListDictionary Attributes
        {
            get
            {
                ListDictionary attributes = new ListDictionary();
                foreach (XAttribute a in mNode.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    attributes[a.Name.LocalName] = a.Value;
                }
                return attributes;
            }
        }

        internal string GetAttribute(string name)
        {
            return (string)mNode.Attribute(name);
        }

        internal XElement Child(string tagName)
        {
            return mNode.Elements().FirstOrDefault(e => e.Name.LocalName == tagName);
        }

        internal string GetTag(string tagName)
        {
            XElement child = Child(tagName);
            return child == null ? null : child.Value;
        }

        public override string ToString()
        {
            return mNode.ToString(SaveOptions.DisableFormatting);
        }
    }

    public class ElementList : CollectionBase
    {
        internal void Add(Element e)
        {
            List.Add(e);
        }
    }
}
