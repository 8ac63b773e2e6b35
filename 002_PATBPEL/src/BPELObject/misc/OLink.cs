/*
 * Represents a BPEL link between a source activity and a target activity in a flow, with an
 * optional transition condition. ToLTSFormat builds an LTS Link once and caches it in LTSProcess.
 * getSource renders the source element that names the link and carries its condition.
 */
using System;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELObject.@base;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.LTS.scope;

namespace PAT.BPEL.BPELObject.misc
{
    public class OLink : OBase
    {
        internal const long serialVersionUID = -1L;

        public OFlow declaringFlow;
        public String name;
        public OExpression transitionCondition;
        public OActivity source;
        public OActivity target;

        public OLink(OProcess owner)
            : base(owner)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (this.LTSProcess == null)
            {
                Flow e = null;
                Activity s = null;
                Activity t = null;
                this.LTSProcess = new Link(e, name, (Expression)info.ToLTSProcess(transitionCondition, info), s, t);
            }
            return this.LTSProcess;
        }   

        public XElement getSource(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("source", info.processNamespace);
            xf.AddAttribute("linkName", name);
            // The transitionCondition child is created up front but added only when the
            // condition's XPath text is non-empty, so a link without a condition yields a bare
            // source element carrying just linkName.
            XElement transCondNode = new XElement(XName.Get("transitionCondition", info.processNamespace));
            String conditionXPath = OExpression.GetExpressionXPath(transitionCondition);
            if (!String.IsNullOrEmpty(conditionXPath))
            {
                transCondNode.Add(conditionXPath);
                xf.AddContent(transCondNode);
            }
            return xf.ToXML();
        }
    }

}
