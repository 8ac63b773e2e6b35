/*
 * Base wrapper around an XElement for the BPEL object model. Child wrappers are created through
 * BpelObjectFactory on first access and then cached. Typed lookups filter those children by
 * wrapper class or XML name. Attribute readers treat empty values as absent. Prefixed names are
 * resolved against in-scope namespaces, the BPEL version is detected from the element's namespace,
 * and source positions come from IXmlLineInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.BPELParser.bom
{
    public class BpelObject : SourceLocation
    {
        private XElement _element;
        private XName _type;
        private Uri _docURI;
        /// <summary>
        /// Null until getChildren first runs; after that the cached list is reused, so later XML
        /// edits are not reflected.
        /// </summary>
        private List<BpelObject> _children = null;

        public BpelObject(XElement el)
        {
            _element = el;
            _type = el.Name;
        }

        public XName getType()
        {
            return _type;
        }

        public XElement getElement()
        {
            return _element;
        }

        /// <summary>
        /// Walks from this element up to the root. Because the first entry for a prefix is kept,
        /// the nearest declaration wins; for example, a child's xmlns:a="u1" hides the root's
        /// xmlns:a="u2". The default namespace is stored under key "0".
        /// </summary>
        public virtual MyDictionary<String, String> NamespaceTableForCurrElem()
        {
            MyDictionary<String, String> table = new MyDictionary<String, String>();
            XElement current = _element;
            do
            {
                foreach (XAttribute attr in current.Attributes())
                {
                    if (attr.Name == "xmlns")
                    {
                        if (!table.ContainsKey("0"))
                            table.Add("0", attr.Value);
                    }
                    else if (attr.Name.Namespace == XNamespace.Xmlns)
                    {
                        String prefix = attr.Name.LocalName;
                        if (!table.ContainsKey(prefix))
                            table.Add(prefix, attr.Value);
                    }
                }
                current = current.Parent;
            } while (current != null);
            return table;
        }

        public virtual String NamespaceForPrefix(String prefix)
        {
            // Resolves through the in-scope declarations of the element and returns null when the
            // prefix is unbound.
            XNamespace ns = _element.GetNamespaceOfPrefix(prefix);
            return ns == null ? null : ns.ToString();
        }

        public XName derefQName1(String xname)
        {
            return derefQName1(xname, "");
        }

        public XName derefQName1(String xname, String targetNamespace)
        {
            XElement el = _element;
            if (xname == null)
                return null;

            // The name is split at the first colon. For example, "tns:Order" gives local name
            // "Order" in the namespace bound to tns, while "Order" uses targetNamespace if it is
            // non-empty and otherwise the element's default namespace. An unbound prefix gives
            // null.
            int idx = xname.IndexOf(':');
            if (idx == -1)
            {
                if (!String.IsNullOrEmpty(targetNamespace))
                    return XName.Get(xname, targetNamespace);
                else
                    return XName.Get(xname, el.GetDefaultNamespace().ToString());
            }
            else
            {
                String prefix = xname.Substring(0, idx);
                String localName = xname.Substring(idx + 1);
                String uri = NamespaceForPrefix(prefix);
                if (uri == null)
                    return null;
                return XName.Get(localName, uri);
            }
        }

        public int getLineNo()
        {
            // Line numbers come from IXmlLineInfo and are 0 unless the document was loaded with
            // line information.
            return ((IXmlLineInfo)_element).LineNumber;
        }

        public MyDictionary<XName, Object> getExtensibilityElements()
        {
            MyDictionary<XName, Object> result = new MyDictionary<XName, Object>();
            foreach (BpelObject child in getChildren())
            {
                XElement childElement = child.getElement();
                // The match is by namespace name only, so children and attributes outside this
                // element's namespace are included, and this also covers unqualified attributes
                // with an empty namespace.
                if (childElement.Name.NamespaceName != getType().NamespaceName)
                {
                    result.Add(child.getType(), child);
                }
            }

            IEnumerable<XAttribute> extAttributes = getElement().Attributes()
                .Where(e => e.Name.NamespaceName != getType().NamespaceName);
            foreach (XAttribute attr in extAttributes)
            {
                result.Add(attr.Name, attr.Value);
            }
            return result;
        }

        public XElement getExtensibilityElement(XName extElName)
        {
            BpelObject child = getFirstChild(extElName);
            if (child == null)
                return null;
            return child.getElement();
        }

        public XElement getFirstExtensibilityElementElement()
        {
            // First() throws when the element has no child outside its own namespace.
            return getElement().Elements()
                .Where(e => e.Name.NamespaceName != getType().NamespaceName)
                .First();
        }

        public bool is11()
        {
            String ns = getType().NamespaceName;
            // Any namespace other than the two listed ones is treated as not 1.1.
            return ns != null && (ns == "http://schemas.xmlsoap.org/ws/2003/03/business-process/" ||
                                  ns == Bpel11QNames.NS_BPEL4WS_PARTNERLINK_2003_05);
        }

        public bool is20Draft()
        {
            String ns = getType().NamespaceName;
            return ns != null && (ns == Bpel20QNames.NS_WSBPEL2_0 ||
                                  ns == Bpel20QNames.NS_WSBPEL_PARTNERLINK_2004_03);
        }

        protected bool isAttributeSet(String attrname)
        {
            return getAttribute(attrname, null) != null;
        }

        public List<T> getChildren<T>() where T : BpelObject
        {
            List<T> result = new List<T>();
            foreach (BpelObject child in getChildren())
            {
                // Matches the exact wrapper class or any subclass, keeping document order.
                if (child.GetType() == typeof(T) || child.GetType().IsSubclassOf(typeof(T)))
                {
                    result.Add((T)child);
                }
            }
            return result;
        }

        public T getFirstChild<T>() where T : BpelObject
        {
            List<T> children = this.getChildren<T>();
            // Returns default(T), which is null for these reference types, when no child matches.
            if (children.Count == 0)
                return default(T);
            return children[0];
        }

        protected List<BpelObject> getChildren(XName type)
        {
            List<BpelObject> result = new List<BpelObject>();
            foreach (BpelObject child in getChildren())
            {
                // Unlike the generic overloads, this matches the exact XML name of the child
                // rather than its wrapper class.
                if (child.getType().Equals(type))
                {
                    result.Add(child);
                }
            }
            return result;
        }

        protected BpelObject getFirstChild(XName type)
        {
            foreach (BpelObject child in getChildren())
            {
                if (child.getType().Equals(type))
                {
                    return child;
                }
            }
            return null;
        }

        protected XName rewriteTargetNS(XName target)
        {
            // Keeps the local name and moves it into this element's namespace.
            return XName.Get(target.LocalName, getType().Namespace.ToString());
        }

        protected List<BpelObject> getChildren()
        {
            if (_children == null)
            {
                _children = new List<BpelObject>();
                foreach (XElement child in _element.Elements())
                {
                    // Children receive whatever document URI is set when this first runs, since
                    // the list is built once.
                    _children.Add(createBpelObject(child));
                }
            }
            return _children;
        }

        protected BpelObject createBpelObject(XElement element)
        {
            return BpelObjectFactory.getInstance().createBpelObject(element, _docURI);
        }

        protected String getAttribute(XName name, String dflt)
        {
            XAttribute attr = _element.Attribute(name);
            if (attr != null)
            {
                String value = attr.Value;
                // An attribute that is present but empty falls back to dflt, exactly like a
                // missing one.
                if (!String.IsNullOrEmpty(value))
                    return value;
            }
            return dflt;
        }

        protected String getAttribute(String name, String dflt)
        {
            XAttribute attr = _element.Attribute(XName.Get(name));
            if (attr != null)
            {
                String value = attr.Value;
                if (!String.IsNullOrEmpty(value))
                    return value;
            }
            return dflt;
        }

        protected T getAttribute<T>(String attrName, MyDictionary<String, T> map, T notset)
        {
            String value = getAttribute(attrName, null);
            // Missing or empty values give notset; any other value is looked up in map.
            if (String.IsNullOrEmpty(value))
                return notset;
            return map[value];
        }

        protected String getAttribute(String name)
        {
            return getAttribute(name, null);
        }

        public String toString()
        {
            return DOMUtils.domToString(_element);
        }

        public int getColumnNo()
        {
            return ((IXmlLineInfo)_element).LinePosition;
        }

        public String getPath()
        {
            return null;
        }

        public Uri getURI()
        {
            return _docURI;
        }

        public void setURI(Uri uri)
        {
            _docURI = uri;
        }
    }
}
