/*
 * LTS form of a BPEL while loop, with an optional loop bound, response time and timer. In
 * verification, each step evaluates the condition against the global environment. A true condition
 * turns the loop into a sequence of its body followed by itself, and a false one turns it into
 * Skip, both through a τ transition. Synthesis handles only a loop that is in a bad state.
 * SetTimer adds clock and response-time parameter constraints, and ToXML writes the loop back as a
 * while element with extension attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Utility;
using PAT.BPEL.Environment;
using PAT.BPEL.BPELParser.formatter;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.Synthesis;
using PAT.BPEL.PPL;

namespace PAT.BPEL.LTS.activity
{
    public class While : Activity
    {
        /// <summary>
        /// Response time in milliseconds. The value -1 makes ToXML leave out the responseTimeInMSec
        /// attribute.
        /// </summary>
        public int responseTimeinMs;
        /// <summary>
        /// Loop bound. The value -1 makes ToXML leave out the maxNumOfLoop attribute, and
        /// MoveOneStep does not read this field.
        /// </summary>
        public int maxNumOfLoop;
        public Expression whileCondition;
        public Activity activity;
        /// <summary>
        /// Clock id. The value 0 means no timer has been assigned, which both SetTimer and ToXML
        /// test.
        /// </summary>
        public byte TimerID;
        public ResponseTimeParameter ResponseTimeParameter;

        public While(Expression whileCondition, Activity activity, ResponseTimeParameter ResponseTimeParameter, Activity act, int maxNumOfLoop, int responseTimeinMs, byte TimerID)
            : base(act)
        {
            this.whileCondition = whileCondition;
            this.activity = activity;
            this.maxNumOfLoop = maxNumOfLoop;
            this.responseTimeinMs = responseTimeinMs;
            this.TimerID = TimerID;            
            this.ResponseTimeParameter = ResponseTimeParameter;

            //# DataManager
            StringBuilder sb = new StringBuilder(50);
            // The identity key is a fixed tag followed by the process IDs of the condition, body,
            // loop bound and response time, separated by $, and then the base ID.
            // DataManager.InitializeProcessID maps this key to the value stored in ProcessID. The
            // timer and the parameter are not part of the key.
            sb.Append("`33");
            sb.Append(BPELUtility.GetProcessID(whileCondition));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(activity));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(maxNumOfLoop));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(responseTimeinMs));
            sb.Append("$");
            sb.Append(this.ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(sb.ToString());
        }

        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> nextStep = new List<VerificationConfiguration>();

            // Only evaluated data is handled here. Under data abstraction the step throws
            // NotSupportedException.
            if (eStep.ConfigInfo.withWSDL())
            {
                Boolean condition = whileCondition.EvaluateBool(eStep.BPELGlobalEnv, eStep.ConfigInfo);

                if (condition == true)
                {
                    // Unrolls one iteration by putting the body and then this same While in a
                    // sequence, so the condition is tested again once the body finishes. Example:
                    // a condition that is true twice and then false yields body, body, Skip. The
                    // global environment is passed on unchanged.
                    List<Activity> newConts = new List<Activity>();
                    newConts.Add(this.activity);
                    newConts.Add((Activity)this);

                    // GetSequenceProcess receives a fresh Activity(null) as its base activity, and
                    // its result is cast to Sequence.
                    Sequence newP = (Sequence)Sequence.GetSequenceProcess(newConts, (new Activity(null)));
                    nextStep.Add(new VerificationConfiguration(newP, "τ", "while:" + name, eStep.BPELGlobalEnv));
                }
                else
                {
                    nextStep.Add(new VerificationConfiguration(new Skip(), "τ", "while:" + name, eStep.BPELGlobalEnv));
                }
            }
            else
            {
                throw new NotSupportedException("While with data abstraction is not supported");
            }

            return nextStep;
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> nextStep = new List<SynthesizeConfiguration>();

            // A loop in a bad state moves to a single BadState configuration that carries the
            // step's response-time constraint and delay. Any other state throws.
            if (this.IsBadState)
            {
                nextStep.Add(new SynthesizeConfiguration(new BadState(eStep), "τ", BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));
                return nextStep;
            }
            else 
                throw new NotSupportedException("While synthesis is not supported at the moment");
        }

        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            // A While that already has a timer keeps it: the constraints are added for the
            // existing TimerID and the same instance is returned, so newTimerID is not used.
            // Otherwise the constraints use newTimerID, and a new While is built whose body also
            // receives the timer.
            if (TimerID != 0)
            {
                clocks.AddParInequality(TimerID, ResponseTimeParameter);
                clocks.AddParameterInquality(ResponseTimeParameter, responseTimeinMs);
                return this;
            }
            else
            {
                clocks.AddParInequality(newTimerID, ResponseTimeParameter);
                clocks.AddParameterInquality(ResponseTimeParameter, responseTimeinMs);
                return new While(whileCondition, (Activity)this.activity.SetTimer(newTimerID, clocks), ResponseTimeParameter, new Activity(this), maxNumOfLoop, responseTimeinMs, newTimerID);
            }
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("while", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));

            if(maxNumOfLoop !=-1)
            {
                XName attributeName = XName.Get("maxNumOfLoop", BPELConstant.BPELExtensionNamespace);
                xf.AddAttribute(attributeName, maxNumOfLoop.ToString());
            }

            if (responseTimeinMs != -1)
            {
                XName attributeName = XName.Get("responseTimeInMSec", BPELConstant.BPELExtensionNamespace);
                xf.AddAttribute(attributeName, responseTimeinMs.ToString());
            }

            if (TimerID != 0)
            {
                XName attributeName = XName.Get(BPELConstant.Attr_TimerID, BPELConstant.BPELExtensionNamespace);
                xf.AddAttribute(attributeName, Constraint.ClockToString(TimerID));
            }

            // The parameterName attribute is written unless HideLTSAddition is set, so
            // ResponseTimeParameter must be non-null in that case.
            if (!info.HideLTSAddition)
            {
                XName attributeName = XName.Get("parameterName", BPELConstant.BPELExtensionNamespace);
                xf.AddAttribute(attributeName, ResponseTimeParameter.GetParamName());
            }

            xf.AddContent(GetStandardElements(info));

            //condition node
            XElement conditionNode = new XElement(XName.Get("condition", info.processNamespace)); ;
            String conditionXPath = LTS.expression.Expression.GetExpressionXPath(whileCondition);
            // A null or empty XPath for the condition throws CompilationException instead of
            // writing an empty condition element.
            if (!String.IsNullOrEmpty(conditionXPath))
            {
                conditionNode.Add(conditionXPath);
            }
            else
            {
                CommonCompilationMessages messages = new CommonCompilationMessages();
                throw new CompilationException(messages.errExpressionCannotIdentify());
            }
            xf.AddContent(conditionNode);

            // The body is written after the condition element, following the standard elements.
            xf.AddContent(this.activity.ToXML(info));
            return xf.ToXML();
        }
    }
}
