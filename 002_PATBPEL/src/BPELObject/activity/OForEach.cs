/*
 * Holds the parsed model of a BPEL forEach activity and turns it into two outputs. One is an LTS
 * ForEach, built by converting each part through info.ToLTSProcess and kept in LTSProcess so later
 * calls return the same object. The other is a forEach XML element rebuilt from the fields. The
 * nested CompletionCondition converts its branch count the same cached way. The completion
 * condition is optional and is left out of the XML and of ToString when null, while the counter
 * variable, both counter expressions and the inner scope are read without a null check during XML
 * output.
 */
using PAT.BPEL.BPELObject.expression;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;

namespace PAT.BPEL.BPELObject.activity {
public class OForEach : PAT.BPEL.BPELObject.@base.OActivity
{
    internal const long serialVersionUID = -1L;
    /// <summary>
    /// Loop counter; only its name reaches the XML, as the counterName attribute.
    /// </summary>
    public PAT.BPEL.BPELObject.activity.OScope.Variable counterVariable;
    /// <summary>
    /// Written as the parallel attribute through info.convertYesNo; the LTS ForEach receives the
    /// flag unchanged.
    /// </summary>
    public bool parallel;
    public OExpression startCounterValue, finalCounterValue;
    /// <summary>
    /// Optional; null means no completionCondition element is written.
    /// </summary>
    public CompletionCondition completionCondition;
    /// <summary>
    /// Body of the loop; it is written as the last child of the forEach element.
    /// </summary>
    public PAT.BPEL.BPELObject.activity.OScope innerScope;

    public OForEach(PAT.BPEL.BPELObject.OProcess owner, PAT.BPEL.BPELObject.@base.OActivity parent) : base(owner, parent)
    {
    }

    public override string ToString()
    {
            return "+{OForEach : " + name
            + ", counterName=" + counterVariable.name
            + ", parallel=" + parallel
            + ", startCounterValue=" + startCounterValue
            + ", finalCounterValue=" + finalCounterValue
            + ", completionCondition=" + (completionCondition == null ? "" : completionCondition.branchCount.toString())
            + "}";
    }
    /// <summary>
    /// Cached in LTSProcess. The inner scope goes through info.ToLTSProcess like the other parts.
    /// </summary>
    public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(PAT.BPEL.BPELParser.formatter.LTSFormatterInfo info)
    {
        //when serialized, many LTSProcesses will be null
        if (LTSProcess == null)
        {
            PAT.BPEL.LTS.activity.Scope.Variable LTScounterVarialble = (PAT.BPEL.LTS.activity.Scope.Variable)info.ToLTSProcess(counterVariable, info);
            PAT.BPEL.LTS.expression.Expression LTSstartCounterValue = (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(startCounterValue, info);
            PAT.BPEL.LTS.expression.Expression LTSfinalCounterValue = (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(finalCounterValue, info);
            PAT.BPEL.LTS.activity.ForEach.CompletionCondition LTScompletionCondition = (PAT.BPEL.LTS.activity.ForEach.CompletionCondition)info.ToLTSProcess(completionCondition, info);
            PAT.BPEL.LTS.activity.Scope LTSInnerScope = (PAT.BPEL.LTS.activity.Scope)info.ToLTSProcess(innerScope, info);
            // The trailing Activity argument is built from this node and info, next to the
            // converted parts.
            PAT.BPEL.LTS.activity.ForEach o = new PAT.BPEL.LTS.activity.ForEach(LTScounterVarialble, parallel, LTSstartCounterValue, LTSfinalCounterValue, LTScompletionCondition, LTSInnerScope, new PAT.BPEL.LTS.@base.Activity(this, info));
            LTSProcess = o;
        }
        return LTSProcess;
    }

    public override System.Xml.Linq.XElement ToXML(XMLFormatterInfo info)
    {
        // Attributes come first, with counterName and parallel ahead of the standard ones.
        // Children follow in a fixed order: standard elements, startCounterValue,
        // finalCounterValue, the optional completionCondition, then the inner scope.
        PAT.BPEL.BPELParser.formatter.XMLFormatter f = new PAT.BPEL.BPELParser.formatter.XMLFormatter("forEach", info.processNamespace);
        f.AddAttribute("counterName", counterVariable.name);
        f.AddAttribute("parallel", info.convertYesNo(parallel));

        f.AddAttribute(GetStandardAttribute(info));

        f.AddContent(GetStandardElements(info));
        PAT.BPEL.BPELParser.formatter.XMLFormatter sce = new PAT.BPEL.BPELParser.formatter.XMLFormatter("startCounterValue", info.processNamespace);
        // Each counter expression becomes the text content of its own element through
        // OExpression.GetExpressionXPath.
        sce.AddTextContent(OExpression.GetExpressionXPath(startCounterValue));
        f.AddContent(sce.ToXML());
        PAT.BPEL.BPELParser.formatter.XMLFormatter fce = new PAT.BPEL.BPELParser.formatter.XMLFormatter("finalCounterValue", info.processNamespace);
        fce.AddTextContent(OExpression.GetExpressionXPath(finalCounterValue));
        f.AddContent(fce.ToXML());
        if (completionCondition != null)
        {
            // The condition is written as completionCondition wrapping one branches element, whose
            // text is the branch count expression and whose successfulBranchesOnly attribute is
            // yes or no.
            PAT.BPEL.BPELParser.formatter.XMLFormatter cce = new PAT.BPEL.BPELParser.formatter.XMLFormatter("completionCondition", info.processNamespace);
            PAT.BPEL.BPELParser.formatter.XMLFormatter bc = new PAT.BPEL.BPELParser.formatter.XMLFormatter("branches", info.processNamespace);
            bc.AddAttribute("successfulBranchesOnly", info.convertYesNo(completionCondition.successfulBranchesOnly));
            bc.AddTextContent(OExpression.GetExpressionXPath(completionCondition.branchCount));
            cce.AddContent(bc.ToXML());
            f.AddContent(cce.ToXML());
        }
        f.AddContent(innerScope.ToXML(info));
        return f.ToXML();
    }

    /// <summary>
    /// Completion rule for a forEach: how many branches must finish, and whether only successful
    /// ones count.
    /// </summary>
    public class CompletionCondition : PAT.BPEL.BPELObject.@base.OBase
    {
        internal const long serialVersionUID = -1L;
        public bool successfulBranchesOnly;
        public PAT.BPEL.BPELObject.expression.OExpression branchCount;

        public CompletionCondition(PAT.BPEL.BPELObject.OProcess owner) : base(owner)
	    {
	    }

        public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(PAT.BPEL.BPELParser.formatter.LTSFormatterInfo info)
        {
            //when serialized, many LTSProcesses will be null
            if (LTSProcess == null)
            {
                // Converted once and cached, like the outer activity; branchCount goes through
                // info.ToLTSProcess and successfulBranchesOnly is copied as is.
                LTSProcess = new PAT.BPEL.LTS.activity.ForEach.CompletionCondition(successfulBranchesOnly, (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(branchCount, info));
            }
            return LTSProcess;
        }
    }
}

}
