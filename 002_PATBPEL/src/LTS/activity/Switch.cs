/*
 * Models a BPEL if/else as an ordered list of cases, each pairing a condition with the activity it
 * guards. The class provides state exploration for verification and synthesis, simulated
 * execution, and XML output. The last case acts as the else: XML writes it without a condition,
 * and verification with WSDL data takes it without evaluating it. Both MoveOneStep overloads add
 * an extra Skip step labelled [Else] unless the last case's expression is a ConstantExpression.
 * SetTimer rebuilds the tree with timed activities.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.Environment;
using System.Xml.Linq;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.Synthesis;
using PAT.BPEL.ServiceSimulation;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.BPELParser.api;
using static PAT.BPEL.Assertions.DataStore;

namespace PAT.BPEL.LTS.activity
{
    public class Switch : Activity
    {
        /// <summary>
        /// Position matters: the first case becomes the if, the middle ones become elseif, and the
        /// last one becomes the else.
        /// </summary>
        private List<Case> _cases = new List<Case>();
        /// <summary>
        /// Written as an extension attribute in ToXML unless it equals BPELConstant.EmptyAOID;
        /// SetTimer fills it from clocks.GetNewAOID().
        /// </summary>
        public byte AOId;

        /// <summary>
        /// One guarded branch; it is a BProcess so that it carries its own process ID, which feeds
        /// the enclosing Switch's ID.
        /// </summary>
        public class Case : BProcess
        {
            public Expression expression;
            public Activity activity;

            public Case(Expression expression, Activity activity)
            {
                this.expression = expression;
                this.activity = activity;
                StringBuilder pid = new StringBuilder(50);
                pid.Append("`29");
                pid.Append(BPELUtility.GetProcessID(expression));
                pid.Append("$");
                pid.Append(BPELUtility.GetProcessID(activity));
                pid.Append("$");
                pid.Append(ProcessID);
                ProcessID = DataManager.InitializeProcessID(pid.ToString());
            }

            public override void Execute()
            {
                this.activity.Execute();
            }

            public override BProcess  SetTimer(byte newTimerID, ClockInfo clocks)
            {
                 // The expression is shared with the original case; only the activity is replaced
                 // by its timed version.
                 return new Case(expression, (Activity)this.activity.SetTimer(newTimerID,clocks));
            }
        }

        public Switch(List<Case> _cases, Activity act)
            : base(act)
        {
            this._cases = _cases;
            //Init the PID
            StringBuilder pidTemp = new StringBuilder(50);
            pidTemp.Append("`28");
            foreach (Case _c in _cases)
            {
                pidTemp.Append(BPELUtility.GetProcessID(_c));
                pidTemp.Append("$");
            }
            // Example: cases with IDs A and B give the fixed prefix, then A$B$$, then the
            // inherited ID, before the string is registered with DataManager.
            pidTemp.Append("$");
            pidTemp.Append(ProcessID);
            ProcessID = DataManager.InitializeProcessID(pidTemp.ToString());
        }

        private void addCondition(XMLFormatter xf, Case case0, XMLFormatterInfo info)
        {
            XElement xeCondition = new XElement(XName.Get("condition", info.processNamespace));
            // An empty or null XPath means the condition cannot be written, so conversion fails
            // with a CompilationException instead of emitting an empty condition.
            string conditionStr = Expression.GetExpressionXPath(case0.expression);
            if (!string.IsNullOrEmpty(conditionStr))
            {
                xeCondition.Add(conditionStr);
            }
            else
            {
                CommonCompilationMessages compilationMessages = new CommonCompilationMessages();
                throw new CompilationException(compilationMessages.errExpressionCannotIdentify());
            }
            xf.AddContent(xeCondition);
        }

        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            List<Case> timedCases = new List<Case>();
            for (int i = 0; i < _cases.Count; i++)
            {
                timedCases.Add((Case)this._cases[i].SetTimer(newTimerID, clocks));
            }
            // Each case is converted to its timed form, and the new Switch is built from this
            // one's activity data with an AOID taken from the clock info.
            return new Switch(timedCases, new Activity(this)) { AOId = clocks.GetNewAOID() };
        }

        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> result = new List<VerificationConfiguration>();
            for (int i = 0; i < _cases.Count; i++)
            {
                Case _case = _cases[i];
                // Without WSDL data no condition is evaluated, and every case becomes a τ
                // alternative. With WSDL data, the loop stops at the first case whose condition
                // holds.
                if (eStep.ConfigInfo.withWSDL())
                {
                    bool conditionTest = true;
                    //the last case may be selected by the last else if it fails.
                    //so there is no need to check it.
                    if (i < _cases.Count - 1)
                    {
                        conditionTest = _case.expression.EvaluateBool(eStep.BPELGlobalEnv, eStep.ConfigInfo);
                    }
                    if (conditionTest)
                    {
                        result.Add(new VerificationConfiguration(_case.activity, "τ", this.GetDisplayName(_case), eStep.BPELGlobalEnv));
                        // Example with three cases and WSDL data: if case 0 is false and case 1
                        // true, result holds only case 1; if both are false, case 2 is added
                        // without evaluation.
                        break;
                    }
                }
                else
                {
                    result.Add(new VerificationConfiguration(_case.activity, "τ", this.GetDisplayName(_case), eStep.BPELGlobalEnv));
                }
            }

            //by default, we have another 'else' to 'skip'; with WSDL data, only beside the last case.
            if (!(_cases[_cases.Count - 1].expression is ConstantExpression) && (!eStep.ConfigInfo.withWSDL() || result[0].BpelProcess == _cases[_cases.Count - 1].activity))
            {
                // Reached when the last expression is not a ConstantExpression and either there is
                // no WSDL data or result[0] leads into the last case's activity, as when every
                // earlier condition was false.
                VerificationConfiguration _case1 = new VerificationConfiguration(new Skip(), "τ", "[Else]", eStep.BPELGlobalEnv);
                result.Add(_case1);
            }
            return result;
        }

        public override void Execute()
        {
            Case chosenCase = null;
            // The simulator supplies the index for the given case count. The chosen branch's
            // display name is pushed to the service adapter's queue before the case runs.
            int chooseOne = Simulator.GetConditionalIndex(_cases.Count);
            chosenCase = _cases[chooseOne];

            String displayName = GetDisplayName(chosenCase);
            ServiceSimulation.Simulator.ServiceAdapter.SyncUpdateQueue(displayName);
            chosenCase.Execute();
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> result = new List<SynthesizeConfiguration>();

            // A state flagged bad has one successor, a BadState with the bad-state display name,
            // and its cases are not explored.
            if (IsBadState)
            {
                result.Add(new SynthesizeConfiguration(new BadState(eStep), "τ", BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));
                return result;
            }


            for (int i = 0; i < _cases.Count; i++)
            {
                Case _case = _cases[i];

                // Synthesis never evaluates conditions: every case is an alternative, each flagged
                // through BPELUtility.IsBadState for this switch.
                result.Add(new SynthesizeConfiguration(_case.activity, "τ", this.GetDisplayName(_case), eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay,
                    BPELUtility.IsBadState(eStep, this)));
            }
            
            //by default, we have another 'else' to 'skip'.
            if (!(_cases[_cases.Count - 1].expression is ConstantExpression))
            {
                SynthesizeConfiguration _case1 = new SynthesizeConfiguration(new PAT.BPEL.LTS.Skip(), "τ", "[Else]", eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay,
                    BPELUtility.IsBadState(eStep, this));
                result.Add(_case1);
            }
            return result;
        }

        private string GetDisplayName(Case myCase){
            string expressionXpath = Expression.GetExpressionXPath(myCase.expression);

            // Example: a case whose XPath is x > 1 is shown as [if:x > 1], and a case with no
            // XPath is shown as [else].
            if (!string.IsNullOrEmpty(expressionXpath))
            {
                return "[if:" + Expression.GetExpressionXPath(myCase.expression) + "]";
            }
            else
            {
                return "[else]";
            }
            
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            // An empty switch produces null rather than an element.
            if (_cases.Count > 0)
            {
                Case case0 = _cases[0];

                XMLFormatter xf = new XMLFormatter("if", info.processNamespace);
                xf.AddAttribute(GetStandardAttribute(info));
                if (AOId != BPELConstant.EmptyAOID)
                {
                    XName xn = XName.Get(BPELConstant.Attr_AOID, BPELConstant.BPELExtensionNamespace);
                    xf.AddAttribute(xn, AOId.ToString());
                }
                xf.AddContent(GetStandardElements(info));
                addCondition(xf, case0, info);
                xf.AddContent(case0.activity.ToXML(info));

                // Example with four cases: case 0 becomes the if, cases 1 and 2 become elseif
                // elements, and case 3 becomes the else. With two cases there is no elseif, and
                // with one case there is no else.
                if (_cases.Count > 2)
                {
                    for (int i = 1; i < _cases.Count - 1; i++)
                    {
                        XMLFormatter elseif = new XMLFormatter("elseif", info.processNamespace);
                        addCondition(elseif, _cases[i], info);
                        elseif.AddContent(_cases[i].activity.ToXML(info));
                        xf.AddContent(elseif.ToXML());
                    }
                }
                if (_cases.Count > 1)
                {
                    XMLFormatter xf_else = new XMLFormatter("else", info.processNamespace);
                    // The last case is written without its condition; only its activity goes into
                    // the else.
                    xf_else.AddContent(_cases[_cases.Count - 1].activity.ToXML(info));
                    xf.AddContent(xf_else.ToXML());
                }
                return xf.ToXML();
            }
            else return null;
        }
    }
}
