/*
 * Wraps a link source element and its linkName. Where the transition condition comes from depends
 * on the version: when is11() holds, it is built from the transitionCondition attribute, or is
 * null if that attribute is unset; otherwise it is the first child Expression.
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// Summary description for LinkSource.
    /// </summary>
    public class LinkSource : BpelObject
    {
        public LinkSource(XElement el)
            : base(el)
        {
        }

        public String getLinkName()
        {
            return getAttribute("linkName");
        }

        public Expression getTransitionCondition()
        {
            if (is11())
            {
                return isAttributeSet("transitionCondition") ? new Expression11(getElement(), getElement().Attribute("transitionCondition")) : null;
            }
            return getFirstChild<Expression>();
        }
    }
}
