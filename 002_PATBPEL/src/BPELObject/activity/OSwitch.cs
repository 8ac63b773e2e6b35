/*
 * Collects conditional branches in call order through addCase. ToLTSFormat turns each OCase into a
 * Switch.Case, and the whole switch is cached after the first call. ToXML maps the list by
 * position: index 0 becomes the if condition and body, the middle cases become elseif blocks, and
 * the last case becomes else once there are two or more cases. Each written condition must be
 * XPath text, or a CompilationException stops the output.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.LTS.@base;
using Switch = PAT.BPEL.LTS.activity.Switch;

namespace PAT.BPEL.BPELObject.activity
{
    /// <summary>
    /// The compiled "if": cases tried in order; an "else" is a last case whose condition is the
    /// constant true. Written back like the LTS Switch: first case as if, middle ones as elseif,
    /// the last as else.
    /// </summary>
    public class OSwitch : OActivity
    {
        /// <summary>
        /// The order is significant: it decides both evaluation order and where each case lands in
        /// the XML.
        /// </summary>
        private List<OCase> _cases = new List<OCase>();

        public OSwitch(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        /// <summary>
        /// Appends the case, so the order of calls defines the branch order.
        /// </summary>
        public void addCase(OCase acase)
        {
            _cases.Add(acase);
        }

        /// <summary>
        /// Returns the live list, not a copy. Changes made through it show up in both outputs.
        /// </summary>
        public List<OCase> getCases()
        {
            return _cases;
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                List<Switch.Case> cases = new List<Switch.Case>();
                foreach (OCase c in _cases)
                    cases.Add((Switch.Case)info.ToLTSProcess(c, info));
                LTSProcess = new Switch(cases, new Activity(this, info));
            }
            return LTSProcess;
        }

        /// <summary>
        /// Writes one condition element for the case. A null or non-XPath expression gives "" and
        /// throws.
        /// </summary>
        private static void addCondition(XMLFormatter xf, OCase acase, XMLFormatterInfo info)
        {
            XElement condition = new XElement(XName.Get("condition", info.processNamespace));
            string conditionStr = OExpression.GetExpressionXPath(acase.expression);
            if (string.IsNullOrEmpty(conditionStr))
                throw new CompilationException(new CommonCompilationMessages().errExpressionCannotIdentify());
            condition.Add(conditionStr);
            xf.AddContent(condition);
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            // With no cases there is nothing to write, and the method returns null instead of an
            // element.
            if (_cases.Count == 0) return null;
            XMLFormatter xf = new XMLFormatter("if", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            xf.AddContent(GetStandardElements(info));
            // With a single case the output is just an if, with no elseif and no else.
            addCondition(xf, _cases[0], info);
            xf.AddContent(_cases[0].activity.ToXML(info));
            // The loop stops before the last case. Example: 4 cases give if (0), elseif (1),
            // elseif (2), else (3). With 2 cases the loop never runs, giving if plus else.
            for (int i = 1; i < _cases.Count - 1; i++)
            {
                XMLFormatter elseif = new XMLFormatter("elseif", info.processNamespace);
                addCondition(elseif, _cases[i], info);
                elseif.AddContent(_cases[i].activity.ToXML(info));
                xf.AddContent(elseif.ToXML());
            }
            if (_cases.Count > 1)
            {
                // The else block writes only the last case's body. Its condition is not written.
                XMLFormatter xfElse = new XMLFormatter("else", info.processNamespace);
                xfElse.AddContent(_cases[_cases.Count - 1].activity.ToXML(info));
                xf.AddContent(xfElse.ToXML());
            }
            return xf.ToXML();
        }

        /// <summary>
        /// One branch of the switch: a condition paired with the activity it guards. It has no XML
        /// of its own, because OSwitch writes it.
        /// </summary>
        public class OCase : OBase
        {
            public OExpression expression;
            public OActivity activity;

            public OCase(OProcess owner)
                : base(owner)
            {
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                // Condition and body are converted once, and the result is cached.
                if (LTSProcess == null)
                    LTSProcess = new Switch.Case((PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(expression, info),
                        (Activity)info.ToLTSProcess(activity, info));
                return LTSProcess;
            }
        }
    }
}
