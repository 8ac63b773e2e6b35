/*
 * Wrap an assign's copy element and the kinds of from- and to-spec it holds, reading attributes
 * only when a getter is called. BPELVarInitCompiler consumes these specs, for instance comparing
 * getEndpointReference with "myRole".
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// One copy of an assign: a from-spec and a to-spec.
    /// </summary>
    public class Copy : BpelObject
    {
        public Copy(XElement el) : base(el) { }

        public ToFrom getFrom()
        {
            // The factory maps from to the ToFrom base class, so the child is found by element
            // name; to has its own To class and is found by type.
            return (ToFrom)getFirstChild(rewriteTargetNS(XName.Get("from")));
        }

        public To getTo()
        {
            return getFirstChild<To>();
        }

        public bool isKeepSrcElementName()
        {
            // Only the exact text "yes" gives true; no attribute reads as "no", and "true" gives
            // false.
            return getAttribute("keepSrcElementName", "no") == "yes";
        }

        public bool isIgnoreMissingFromData()
        {
            // Same rule as isKeepSrcElementName: only "yes" is true.
            return getAttribute("ignoreMissingFromData", "no") == "yes";
        }
    }

    public class VariableVal11 : VariableVal
    {
        public VariableVal11(XElement el) : base(el) { }
    }

    public class ExtensionVal : ToFrom
    {
        public ExtensionVal(XElement el) : base(el) { }

        public String getExtension()
        {
            return getAttribute("extension");
        }
    }

    public class PartnerLinkVal : ToFrom
    {
        public PartnerLinkVal(XElement el) : base(el) { }

        public String getPartnerLink()
        {
            return getAttribute("partnerLink");
        }

        /// <summary>
        /// "myRole" or "partnerRole"; null when absent.
        /// </summary>
        public String getEndpointReference()
        {
            return getAttribute("endpointReference");
        }
    }

    public class PropertyVal : ToFrom
    {
        public PropertyVal(XElement el) : base(el) { }

        public String getVariable()
        {
            return getAttribute("variable");
        }

        public XName getProperty()
        {
            // property is a prefixed QName resolved by derefQName1.
            return derefQName1(getAttribute("property"));
        }
    }

    public class CompletionCondition : Expression
    {
        public CompletionCondition(XElement el) : base(el) { }

        public Branches getBranches()
        {
            // The Branches child wrapped by the factory, or null when there is none.
            return getFirstChild<Branches>();
        }
    }
}
