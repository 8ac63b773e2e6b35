/*
 * Wraps an assign to/from element. Each getAs accessor checks for its identifying attribute and
 * returns a new wrapper over the same element, or null. The is tests call those accessors, so each
 * test builds a temporary wrapper.
 */
using PAT.BPEL.BPELParser.api;
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class ToFrom : BpelObject
    {
        public ToFrom(System.Xml.Linq.XElement e1)
            : base(e1)
        {
        }

        public VariableVal getAsVariableVal()
        {
            if (base.getAttribute("variable", null) != null)
            {
                // BPEL 1.1 documents get the VariableVal11 form, and all other versions get
                // VariableVal.
                if (is11())
                    return new VariableVal11(this.getElement());
                else
                    return new VariableVal(this.getElement());
            }

            return null;
        }
        public ExtensionVal getAsExtensionVal()
        {
            if (base.getAttribute("extension", null) != null)
                return new ExtensionVal(this.getElement());
            return null;
        }

        public bool isExtensionVal()
        {
            return getAsExtensionVal() != null;
        }

        public bool isVariableVal()
        {
            return getAsVariableVal() != null;
        }

        public PartnerLinkVal getAsPartnerLinkVal()
        {
            if (base.getAttribute("partnerLink", null) != null)
                return new PartnerLinkVal(this.getElement());
            return null;
        }

        public bool isPartnerLinkVal()
        {
            return getAsPartnerLinkVal() != null;
        }

        public bool isPropertyVal()
        {
            return getAsPropertyVal() != null;
        }

        public PropertyVal getAsPropertyVal()
        {
            if (base.getAttribute("property", null) != null)
                return new PropertyVal(this.getElement());
            return null;
        }

        public Expression getAsExpression()
        {
            // For 1.1 this is always null; otherwise the element is wrapped as an Expression
            // whatever attributes it has.
            if (is11())
                return null;
            return new Expression(this.getElement());
        }

    }


    /// <summary>
    /// A to/from that names a variable, with an optional part and header; its location query is the
    /// first Query child, or null when there is none.
    /// </summary>
    public class VariableVal : ToFrom
    {
        public VariableVal(System.Xml.Linq.XElement e1)
            : base(e1)
        {
        }

        public String getVariable()
        {
            return getAttribute("variable", null);
        }

        public String getPart()
        {
            return getAttribute("part", null);
        }

        public String getHeader()
        {
            return getAttribute("header", null);
        }

        public Expression getLocation()
        {
            return this.getFirstChild<Query>();
        }
    }

}
