/*
 * Models a BPEL wait activity that holds optional for and until expressions. ToLTSFormat converts
 * it into an LTS Wait only once and caches the result in LTSProcess, so later calls reuse the same
 * object. ToXML writes a wait element with the standard attributes and elements, followed by a for
 * child or an until child.
 */
using System;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.BPELParser.api;
using System.Xml.Linq;
using PAT.BPEL.LTS.expression;

namespace PAT.BPEL.BPELObject.activity
{
    public class OWait : OActivity
    {
        public OExpression forExpression;
        public OExpression untilExpression;

        public OWait(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // Conversion happens only on the first call. Both expressions go through
            // info.ToLTSProcess whether or not hasFor or hasUntil holds.
            if (this.LTSProcess == null)
            {
                this.LTSProcess = new Wait((PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(forExpression, info), (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(untilExpression, info), new Activity(this, info));
            }
            return this.LTSProcess;
        }

        public Boolean hasFor()
        {
            return (this.forExpression != null);
        }

        public Boolean hasUntil()
        {
            return (this.untilExpression != null);
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("wait", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            xf.AddContent(GetStandardElements(info));

            // When both expressions are set, only the for child is written and the until
            // expression is left out of the XML. When neither is set, no duration child is
            // written.
            if (this.hasFor())
            {
                XMLFormatter forNode = new XMLFormatter("for", info.processNamespace);
                forNode.AddTextContent(OExpression.GetExpressionXPath(this.forExpression));
                xf.AddContent(forNode.ToXML());
            }
            else if (this.hasUntil())
            {
                XMLFormatter untilNode = new XMLFormatter("until", info.processNamespace);
                untilNode.AddTextContent(OExpression.GetExpressionXPath(this.untilExpression));
                xf.AddContent(untilNode.ToXML());
            }
            return xf.ToXML();
        }
    }
}
