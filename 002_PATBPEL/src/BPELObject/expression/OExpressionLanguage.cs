/*
 * Holds an expression language URI and a property map. The constructor keeps the default empty map
 * when null is passed, so properties is not null after construction. The LTS ExpressionLanguage
 * receives only the URI; the properties do not reach it.
 */
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;

namespace PAT.BPEL.BPELObject.expression
{
    /// <summary>
    /// An expression language URI with the properties its compiler reports.
    /// </summary>
    public class OExpressionLanguage : OBase
    {
        public string expressionLanguageUri;
        public MyDictionary<string, string> properties = new MyDictionary<string, string>();

        public OExpressionLanguage(OProcess owner, MyDictionary<string, string> properties)
            : base(owner)
        {
            // A null argument leaves the empty dictionary in place rather than storing null.
            if (properties != null)
                this.properties = properties;
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
                LTSProcess = new ExpressionLanguage(expressionLanguageUri);
            return LTSProcess;
        }
    }
}
