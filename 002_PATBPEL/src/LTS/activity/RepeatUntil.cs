/*
 * LTS form of a repeatUntil loop: it holds the until condition and the loop body and can write
 * itself back as BPEL XML. The constructor builds a composite id from the condition, the body and
 * the id from the base constructor, then registers it through DataManager.InitializeProcessID.
 * ToXML writes the standard attributes and link elements, then the body, then the condition.
 */
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;
using static PAT.BPEL.Assertions.DataStore;
using System.Text;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.Environment;

namespace PAT.BPEL.LTS.activity
{
    public class RepeatUntil : PAT.BPEL.LTS.@base.Activity
    {
        public PAT.BPEL.LTS.expression.Expression untilCondition;
        public PAT.BPEL.LTS.@base.Activity activity;
        /// <summary>
        /// The third argument feeds the base Activity copy constructor, which supplies the shared
        /// activity fields and the ProcessID appended below.
        /// </summary>
        public RepeatUntil(PAT.BPEL.LTS.expression.Expression untilCondition, PAT.BPEL.LTS.@base.Activity activity, PAT.BPEL.LTS.@base.Activity act)
            : base(act)
        {
            this.untilCondition = untilCondition;
            this.activity = activity;

            System.Text.StringBuilder Id = new System.Text.StringBuilder(50);
            // The id is the prefix literal, then the condition id, the body id and the base id,
            // separated by "$", so two loops differing in any of these get different strings.
            Id.Append("`21");
            Id.Append(BPELUtility.GetProcessID(untilCondition));
            Id.Append("$");
            Id.Append(BPELUtility.GetProcessID(activity));
            Id.Append("$");
            Id.Append(this.ProcessID);
            // The composed string is registered, and the returned value replaces ProcessID.
            this.ProcessID = DataManager.InitializeProcessID(Id.ToString());
        }

        public override System.Xml.Linq.XElement ToXML(PAT.BPEL.BPELParser.formatter.XMLFormatterInfo info)
        {
            PAT.BPEL.BPELParser.formatter.XMLFormatter xfRepeatUntil = new PAT.BPEL.BPELParser.formatter.XMLFormatter("repeatUntil", info.processNamespace);
            xfRepeatUntil.AddAttribute(this.GetStandardAttribute(info));
            xfRepeatUntil.AddContent(this.GetStandardElements(info));
            // The loop body is written before the condition element.
            xfRepeatUntil.AddContent(this.activity.ToXML(info));

            XElement xeCondition = new XElement(XName.Get("condition", info.processNamespace));
            string expr = Expression.GetExpressionXPath(this.untilCondition);
            // The condition must have XPath text; an empty or null result throws a
            // CompilationException instead of writing an empty condition.
            if (!string.IsNullOrEmpty(expr))
            {
                xeCondition.Add(expr);
            }
            else
            {
                CommonCompilationMessages cc = new CommonCompilationMessages();
                throw new CompilationException(cc.errExpressionCannotIdentify());
            }
            xfRepeatUntil.AddContent(xeCondition);
            return xfRepeatUntil.ToXML();
        }
    }
}
