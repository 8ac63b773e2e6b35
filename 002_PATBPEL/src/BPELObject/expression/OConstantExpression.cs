/*
 * Wraps a constant value that is never null and converts it once into a ConstantExpression LTS
 * process, paired with the expression language converted through the same info.
 */
using System;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;

namespace PAT.BPEL.BPELObject.expression
{
    public class OConstantExpression : OExpression
    {
        private Object _val;
        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                // The converted language must be an ExpressionLanguage, or the cast throws.
                LTSProcess = new ConstantExpression(_val, (ExpressionLanguage)info.ToLTSProcess(expressionLanguage, info));
            }
            return LTSProcess;
        }

        public Object getVal() {
            return _val; 
        }

        public void setVal(Object val) {
            // The constructor also goes through this check, so an instance never holds null.
            if (val == null) throw new IllegalArgumentException("OConstatExpression cannot be null.");
            _val = val;
        }

        public string toString() {
            return "{OConstantExpression " + _val + "}";
        }

        public OConstantExpression(OProcess owner, object val)
            : base(owner) {
            setVal(val);
        }
    }
}
