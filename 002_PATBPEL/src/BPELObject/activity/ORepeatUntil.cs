/*
 * Converts a repeatUntil activity into the LTS RepeatUntil, which is built once and cached, and
 * back into BPEL XML. ToXML writes the standard attributes and elements first, then the body, then
 * the condition element. Only an XPath 1.0 condition with non-empty text can be written. Any other
 * condition makes ToXML throw a CompilationException instead of producing an empty condition.
 */
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.LTS.@base;

namespace PAT.BPEL.BPELObject.activity
{
    /// <summary>
    /// Runs the body, then repeats it until the condition holds.
    /// </summary>
    public class ORepeatUntil : OActivity
    {
        /// <summary>
        /// The exit test, checked after each run of the body.
        /// </summary>
        public OExpression untilCondition;
        public OActivity activity;

        public ORepeatUntil(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // Both the condition and the body pass through info.ToLTSProcess. The result is cached
            // on the first call.
            if (LTSProcess == null)
                LTSProcess = new PAT.BPEL.LTS.activity.RepeatUntil((PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(untilCondition, info),
                    (Activity)info.ToLTSProcess(activity, info), new Activity(this, info));
            return LTSProcess;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("repeatUntil", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            xf.AddContent(GetStandardElements(info));
            // ToXML is called on the body here, so activity must be set before the XML is written.
            xf.AddContent(activity.ToXML(info));

            XElement condition = new XElement(XName.Get("condition", info.processNamespace));
            string expr = OExpression.GetExpressionXPath(untilCondition);
            // GetExpressionXPath gives "" for a null or non-XPath condition. Either case ends in a
            // compilation error rather than invalid output.
            if (string.IsNullOrEmpty(expr))
                throw new CompilationException(new CommonCompilationMessages().errExpressionCannotIdentify());
            condition.Add(expr);
            xf.AddContent(condition);
            return xf.ToXML();
        }
    }
}
