/*
 * BPEL 1.1 while loop whose condition is an attribute. getCondition wraps that attribute in an
 * Expression11 bound to the element, or returns null when the attribute is absent.
 */
using System;
using System.Xml.Linq;
#pragma warning disable 1591

namespace PAT.BPEL.BPELParser.bom
{
    public class WhileActivity11 : WhileActivity
    {
        public WhileActivity11(XElement e1) 
            : base(e1) { }

        public Expression getCondition()
        {
            return isAttributeSet("condition") ? new Expression11(getElement(), getElement().Attribute("condition")) : null;
        }
    }
}
