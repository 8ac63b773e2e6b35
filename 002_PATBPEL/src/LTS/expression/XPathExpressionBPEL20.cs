/*
 * Assignable expression backed by an XPath string and a map from prefixes to namespaces. Each
 * evaluation creates a new XPathEvaluator and passes it the path, the global valuation, the
 * namespace map and the configuration, so no evaluator state is kept between calls. The four
 * evaluation methods differ only in the result they ask for: an assignment target, a value
 * relative to a context node, an integer or a boolean.
 */
using System;
using System.Linq;
using System.Text;

using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Environment;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.Utility;


using PAT.BPEL.Environment.evaluator.xpath;

namespace PAT.BPEL.LTS.expression
{
    public class XPathExpressionBPEL20 : LValueExpression
    {
        public string xpath;
        public bool isJoinCondition;
        /// <summary>
        /// The constructor overwrites this initial dictionary with its argument, so the field holds
        /// whatever map the caller passed in.
        /// </summary>
        public MyDictionary<string, string> nsMapping = new MyDictionary<string, string>();

        public XPathExpressionBPEL20(string xpath, bool isJoinCondition, ExpressionLanguage expression, MyDictionary<string, string> nsMapping)
            : base(expression)
        {
            this.xpath = xpath;
            this.isJoinCondition = isJoinCondition;
            this.nsMapping = nsMapping;

            //# DataManager
            StringBuilder sb = new StringBuilder(50);
            // The key is built from the path text, isJoinCondition and the base ID. The namespace
            // map is not part of it.
            sb.Append("`41");
            sb.Append(BPELUtility.GetProcessID(xpath));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(isJoinCondition));
            sb.Append("$");
            sb.Append(this.ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(sb.ToString());
        }

        public override object EvaluateAssign(BPELValuation GlobalEnv, ConfigInfo ci)
        {
            XPathEvaluator processor = new XPathEvaluator();
            return processor.EvaluateAssignXPath(xpath, GlobalEnv, nsMapping, ci);
        }

        public override object EvaluateContextNode(BPELValuation GlobalEnv, XMLValue xm, ConfigInfo ci)
        {
            XPathEvaluator processor = new XPathEvaluator();
            return processor.EvalContextNodeXPath(xm, xpath, GlobalEnv, nsMapping, ci);
        }

        public override int EvaluateInteger(BPELValuation GlobalEnv, ConfigInfo ci)
        {
            XPathEvaluator processor = new XPathEvaluator();
            return processor.EvaluateIntValue(xpath, GlobalEnv, nsMapping, ci);
        }

        public override bool EvaluateBool(BPELValuation GlobalEnv, ConfigInfo ci)
        {
            XPathEvaluator processor = new XPathEvaluator();
            return processor.EvaluateBoolValue(xpath, GlobalEnv, nsMapping, ci);
        }

    }
}
