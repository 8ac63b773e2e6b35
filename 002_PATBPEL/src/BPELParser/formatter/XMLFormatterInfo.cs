using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.bom;

namespace PAT.BPEL.BPELParser.formatter
{
    /// <summary>
    /// Options and process-level details for writing a process back to XML. The process
    /// fields are filled by the process node before its scope is written.
    /// </summary>
    public class XMLFormatterInfo
    {
        public bool withWSDL;
        /// <summary>Leaves out the extension attributes only the LTS form carries.</summary>
        public bool HideLTSAddition;

        public string processNamespace;
        public string processName;
        public string targetNamespace;
        public XElement processElement;
        public List<Import> imports;

        private int _prefixCounter = 0;

        public XMLFormatterInfo(bool withWSDL)
            : this(withWSDL, false)
        {
        }

        public XMLFormatterInfo(bool withWSDL, bool hideLTSAddition)
        {
            this.withWSDL = withWSDL;
            this.HideLTSAddition = hideLTSAddition;
        }

        public string convertYesNo(bool value)
        {
            return value ? "yes" : "no";
        }

        /// <summary>
        /// The "prefix:local" form of a qualified name, using the prefixes declared on the
        /// process element; the process default namespace gives the bare local name. A namespace
        /// the process does not declare gets a fresh prefix declared on the element being built.
        /// </summary>
        public string getShortName(XName name, XMLFormatter xf)
        {
            string ns = name.NamespaceName;
            if (string.IsNullOrEmpty(ns))
                return name.LocalName;
            if (processElement != null)
            {
                string prefix = processElement.GetPrefixOfNamespace(ns);
                if (prefix != null)
                    return prefix + ":" + name.LocalName;
                if (processElement.GetDefaultNamespace().NamespaceName == ns)
                    return name.LocalName;
            }
            string newPrefix = "ns" + (++_prefixCounter);
            xf.AddAttribute(new XAttribute(XNamespace.Xmlns + newPrefix, ns));
            return newPrefix + ":" + name.LocalName;
        }
    }
}
