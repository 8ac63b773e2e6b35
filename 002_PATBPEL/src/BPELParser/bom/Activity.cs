/*
 * Wraps a BPEL activity element. The join condition and link accessors read BPEL 1.1 layouts
 * (attributes or direct children) or 2.0 layouts (nested Targets and Sources), depending on is11.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class Activity : JoinFailureSuppressor
    {
        public Activity(System.Xml.Linq.XElement el) : base(el) { }

        public String getName()
        {
            return getAttribute("name", null);
        }

        /// <summary>
        /// Reads an extension attribute in the BPEL extension namespace; it is true only when the
        /// value is exactly "yes", and false when absent.
        /// </summary>
        public bool isBadState()
        {
            return this.getAttribute(XName.Get("isBadState",
                    PAT.BPEL.Utility.BPELConstant.BPELExtensionNamespace), "no") == "yes";
        }
        public Expression getJoinCondition()
        {
            // In 1.1 the condition is a joinCondition attribute on the activity itself; in 2.0 it
            // is the first Expression under Targets. Null is returned when either is missing.
            if (is11())
            {
                XAttribute x = getElement().Attribute("joinCondition");
                return isAttributeSet("joinCondition") ?
                        new Expression11(getElement(), x) : null;

            }
            else
            {
                Targets ts = this.getFirstChild<Targets>();
                return ts == null ? null : ts.getFirstChild<Expression>();
            }
        }
        public List<LinkSource> getLinkSources()
        {
            if (is11())
            {
                return this.getChildren<LinkSource>();
            }
            else
            {
                // A missing Sources (or Targets) container gives an empty list rather than null.
                Sources ss = this.getFirstChild<Sources>();
                if (ss == null)
                    return new List<LinkSource>();

                return ss.getChildren<LinkSource>();
            }
        }

        public List<LinkTarget> getLinkTargets()
        {
            if (is11())
            {
                return this.getChildren<LinkTarget>();
            }
            else
            {
                Targets ts = this.getFirstChild<Targets>();
                if (ts == null)
                    return new List<LinkTarget>();

                return ts.getChildren<LinkTarget>();
            }
        }
    }
}
