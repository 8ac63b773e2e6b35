/*
 * Pairs an expression element with the XObject holding its expression content, and reads the
 * language from the element's queryLanguage attribute.
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class Expression11 : Expression
    {
        XObject _expression = null;

        public Expression11(XElement el, XObject expression) : base(el)
        {
            this._expression = expression;
        }

        public XObject getExpression()
        {
            return _expression;
        }

        public String getExpressionLanguage()
        {
            return this.getAttribute("queryLanguage");
        }
    }
}
