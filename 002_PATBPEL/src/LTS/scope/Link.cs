using System.Text;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.scope
{
    /// <summary>
    /// A link of a flow from a source to a target activity, with its transition condition. The ID
    /// covers the name and the condition only.
    /// </summary>
    public class Link : BProcess
    {
        public Flow declaringFlow;
        public string name;
        public Expression transitionCondition;
        public Activity source;
        public Activity target;

        public Link(Flow declaringFlow, string name, Expression transitionCondition, Activity source, Activity target)
        {
            this.declaringFlow = declaringFlow;
            this.name = name;
            this.transitionCondition = transitionCondition;
            this.source = source;
            this.target = target;

            StringBuilder sb = new StringBuilder(50);
            sb.Append(BPELConstant.LINK);
            sb.Append(BPELUtility.GetProcessID(name));
            sb.Append(BPELConstant.DELIM);
            sb.Append(BPELUtility.GetProcessID(transitionCondition));
            sb.Append(BPELConstant.DELIM);
            sb.Append(ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(sb.ToString());
        }

        /// <summary>
        /// The &lt;source&gt; element; the transitionCondition child is left out when the
        /// condition gives no XPath text.
        /// </summary>
        public XElement getSource(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("source", info.processNamespace);
            xf.AddAttribute("linkName", name);
            string conditionXPath = Expression.GetExpressionXPath(transitionCondition);
            if (!string.IsNullOrEmpty(conditionXPath))
            {
                XElement transCondNode = new XElement(XName.Get("transitionCondition", info.processNamespace));
                transCondNode.Add(conditionXPath);
                xf.AddContent(transCondNode);
            }
            return xf.ToXML();
        }
    }
}
