/*
 * Converts a BPEL 2.0 expression in the XPath 1.0 dialect into an LTS XPathExpressionBPEL20 once
 * and caches it. The conversion carries along whether the expression is a join condition.
 */
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;

namespace PAT.BPEL.BPELObject.expression
{
    /// <summary>A BPEL 1.1-specific dialect of XPath to be used within a BPEL 2.0 process.</summary>
    public class OXPath10ExpressionBPEL20 : OXPath10Expression
    {
        private bool _isJoinCondition;

        public OXPath10ExpressionBPEL20(OProcess owner, bool isJoinCondition)
            : base(owner)
        {
            _isJoinCondition = isJoinCondition;
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                // The expression language is converted through info, while the namespace mapping
                // is passed by reference rather than copied.
                LTSProcess = new PAT.BPEL.LTS.expression.XPathExpressionBPEL20(xpath, _isJoinCondition,
                    (PAT.BPEL.LTS.expression.ExpressionLanguage)info.ToLTSProcess(expressionLanguage, info), nsMapping);
            }
            return LTSProcess;
        }
    }
}
