/*
 * Builds one XML element, in the namespace passed as processName, by adding attributes, text and
 * child elements, then hands out a copy. The single-item and collection overloads skip null input,
 * so callers can pass optional parts straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
#pragma warning disable 1591

namespace PAT.BPEL.BPELParser.formatter
{
    public class XMLFormatter
    {
        protected XElement element;

        public XMLFormatter(String name, String processName)
        {
            element = new XElement(XName.Get(name, processName));
        }

        public void AddAttribute(XAttribute attr)
        {
            if (attr != null)
                element.Add(attr);
        }

        public void AddAttribute(IEnumerable<XAttribute> attrs)
        {
            if (attrs != null)
            foreach (XAttribute attr in attrs)
            {
                AddAttribute(attr);
            }
        }

        public void AddAttribute(List<KeyValuePair<string,string>> attrs)
        {
            if (attrs != null)
            foreach (var kv in attrs)
            {
                AddAttribute(kv.Key, kv.Value);
            }
        }

        public void AddAttribute(String name, String value)
        {
            // The XAttribute constructor throws on a null value, so unlike the XAttribute
            // overloads, a missing value here is not skipped.
            element.Add(new XAttribute(name, value));
        }

        public void AddAttribute(XName name, String value)
        {
            element.Add(new XAttribute(name, value));
        }

        public void AddTextContent(String text)
        {
            element.Add(text);
        }

        public void AddContent(XElement el)
        {
            if (el != null)
                element.Add(el);
        }

        public void AddContent(IEnumerable<XElement> els)
        {
            if (els != null)
            foreach (XElement el in els)
            {
                AddContent(el);
            }
        }

        public XElement ToXML()
        {
            // The copy constructor deep-copies the element, so later additions to this formatter
            // do not change XML already returned.
            return new XElement(element);
        }

        public bool IsEmpty()
        {
            // Attributes are not nodes, so an element that carries only attributes still counts as
            // empty.
            return element.Nodes().ToList().Count ==0;
        }

        public void AddAttribute(Dictionary<String, String> attributes)
        {
            // There is no null guard here, so attributes must be non-null.
            foreach (KeyValuePair<String, String> kp in attributes)
            {
                this.AddAttribute(kp.Key, kp.Value);
            }
        }
    }
}
