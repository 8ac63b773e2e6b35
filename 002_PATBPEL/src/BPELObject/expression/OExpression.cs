using PAT.BPEL.BPELObject.@base;

namespace PAT.BPEL.BPELObject.expression
{
    /// <summary>
    /// A compiled expression in a given expression language.
    /// </summary>
    public abstract class OExpression : OBase
    {
        public OExpressionLanguage expressionLanguage;

        protected OExpression(OProcess owner)
            : base(owner)
        {
        }

        /// <summary>
        /// The XPath text of an XPath expression; any other expression, or null, gives "" (as
        /// the LTS Expression.GetExpressionXPath).
        /// </summary>
        public static string GetExpressionXPath(OExpression cond)
        {
            if (cond is OXPath10Expression)
                return ((OXPath10Expression)cond).xpath;
            return "";
        }
    }
}
