/*
 * Read the correlation parts of a process: a correlation entry on a messaging activity (set name,
 * initiate mode, pattern), the Correlations and Targets containers, which add nothing to
 * BpelObject, and correlation-set declarations with their property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.BPELParser.bom
{
    public class Correlation : BpelObject
    {
        public enum Initiate { UNSET, YES, NO, JOIN }

        /// <summary>
        /// Maps the initiate attribute text onto the enum; UNSET is passed to getAttribute as the
        /// default when the attribute is absent.
        /// </summary>
        private static MyDictionary<String, Initiate> __initiate = new MyDictionary<String, Initiate>
        {
            {"yes", Initiate.YES}, {"no", Initiate.NO}, {"join", Initiate.JOIN}
        };

        public Correlation(XElement el) : base(el) { }

        public String getCorrelationSet()
        {
            return getAttribute("set");
        }

        public Initiate getInitiate()
        {
            return getAttribute<Initiate>("initiate", __initiate, Initiate.UNSET);
        }

        /// <summary>
        /// The invoke pattern: "request", "response" or "request-response"; null when absent.
        /// </summary>
        public String getPattern()
        {
            return getAttribute("pattern");
        }
    }

    public class Correlations : BpelObject
    {
        public Correlations(XElement el) : base(el) { }
    }

    public class Targets : BpelObject
    {
        public Targets(XElement el) : base(el) { }
    }

    public class CorrelationSet : BpelObject
    {
        public CorrelationSet(XElement el) : base(el) { }

        public String getName()
        {
            return getAttribute("name");
        }

        /// <summary>
        /// The whitespace-separated property QNames, each resolved against the element's prefixes.
        /// </summary>
        public XName[] getProperties()
        {
            // Splits on spaces, tabs and line breaks and drops empty pieces: properties="tns:a
            // tns:b" gives two names, and an absent attribute reads as "" and gives an empty
            // array.
            String props = getAttribute("properties", "");
            return props.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => derefQName1(p)).ToArray();
        }
    }
}
