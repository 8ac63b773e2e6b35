/*
 * LTS form of a BPEL forEach: counter variable, parallel flag, start and final counter
 * expressions, an optional completion condition and the inner scope. The constructor builds a key
 * from a fixed prefix tag, the process IDs of every component joined with "$", and the ProcessID
 * set by the base activity, then replaces ProcessID with what DataManager.InitializeProcessID
 * returns for that key. ToXML writes the forEach element, and CompletionCondition builds its ID
 * the same way.
 */
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.Utility;
using System.Text;
using System.Xml.Linq;

namespace PAT.BPEL.LTS.activity
{
    public class ForEach : Activity
    {
        public PAT.BPEL.LTS.activity.Scope.Variable counterVariable;
        public bool parallel;
        public PAT.BPEL.LTS.expression.Expression startCounterValue;
        public PAT.BPEL.LTS.expression.Expression finalCounterValue;
        public PAT.BPEL.LTS.activity.ForEach.CompletionCondition completionCondition;//can be null
        public PAT.BPEL.LTS.activity.Scope innerScope;

        public ForEach(PAT.BPEL.LTS.activity.Scope.Variable counterVariable, bool parallel, PAT.BPEL.LTS.expression.Expression startCounterValue, PAT.BPEL.LTS.expression.Expression finalCounterValue, PAT.BPEL.LTS.activity.ForEach.CompletionCondition completionCondition, PAT.BPEL.LTS.activity.Scope innerScope, Activity act)
            : base(act)
        {

            this.counterVariable = counterVariable;
            this.parallel = parallel;
            this.startCounterValue = startCounterValue;
            this.finalCounterValue = finalCounterValue;
            this.completionCondition = completionCondition;
            this.innerScope = innerScope;

            // The parts are appended in a fixed order with "$" between them, so the same
            // components always give the same key.
            StringBuilder sb = new StringBuilder(50);

            sb.Append("`15");
            sb.Append(BPELUtility.GetProcessID(counterVariable));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(parallel));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(startCounterValue));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(finalCounterValue));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(completionCondition));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(innerScope));
            sb.Append("$");
            // This is the ProcessID set by base(act), read before it is overwritten below.
            sb.Append(ProcessID);
            ProcessID = DataManager.InitializeProcessID(sb.ToString());
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("forEach", info.processNamespace);

            // counterVariable must be non-null, since its name is read directly.
            xf.AddAttribute("counterName", counterVariable.name);
            xf.AddAttribute("parallel", info.convertYesNo(parallel));
            xf.AddAttribute(GetStandardAttribute(info));

            // Children are added in order: standard elements, start value, final value, the
            // optional completion condition, then the inner scope.
            xf.AddContent(GetStandardElements(info));

            XMLFormatter xfStartValue = new XMLFormatter("startCounterValue", info.processNamespace);
            xfStartValue.AddTextContent(PAT.BPEL.LTS.expression.Expression.GetExpressionXPath(startCounterValue));
            xf.AddContent(xfStartValue.ToXML());

            XMLFormatter xfFinalValue = new XMLFormatter("finalCounterValue", info.processNamespace);
            xfFinalValue.AddTextContent(PAT.BPEL.LTS.expression.Expression.GetExpressionXPath(finalCounterValue));
            xf.AddContent(xfFinalValue.ToXML());

            // When there is no completion condition the element is left out; when present it holds
            // only a branches child.
            if (completionCondition != null)
            {
                XMLFormatter xfCondition = new XMLFormatter("completionCondition", info.processNamespace);

                XMLFormatter xfBranches = new XMLFormatter("branches", info.processNamespace);
                xfBranches.AddAttribute("successfulBranchesOnly", info.convertYesNo(completionCondition.successfulBranchesOnly));
                xfBranches.AddTextContent(PAT.BPEL.LTS.expression.Expression.GetExpressionXPath(completionCondition.branchCount));
                xfCondition.AddContent(xfBranches.ToXML());

                xf.AddContent(xfCondition.ToXML());
            }

            // innerScope must be non-null.
            xf.AddContent(innerScope.ToXML(info));

            return xf.ToXML();
        }

        /// <summary>
        /// The branch-count rule of a forEach: branchCount is the expression, and
        /// successfulBranchesOnly is written as a yes/no attribute.
        /// </summary>
        public class CompletionCondition : PAT.BPEL.LTS.@base.BProcess
        {
            public bool successfulBranchesOnly;
            public PAT.BPEL.LTS.expression.Expression branchCount;

            public CompletionCondition(bool successfulBranchesOnly, PAT.BPEL.LTS.expression.Expression branchCount)
            {
                this.successfulBranchesOnly = successfulBranchesOnly;
                this.branchCount = branchCount;

                StringBuilder sb = new StringBuilder(50);

                sb.Append("`16");
                sb.Append(BPELUtility.GetProcessID(successfulBranchesOnly));
                sb.Append("$");
                sb.Append(BPELUtility.GetProcessID(branchCount));
                sb.Append("$");
                // This ProcessID is whatever the BProcess base constructor set, read before it is
                // replaced.
                sb.Append(ProcessID);
                ProcessID = DataManager.InitializeProcessID(sb.ToString());
            }
        }
    }
}
