/*
 * Models a BPEL wait activity during synthesis. A wait keeps a duration for how long to wait, an
 * until expression, and a timer number, where 0 means no timer is assigned yet. SetTimer registers
 * the duration on a clock and returns a wait that carries a timer. MoveOneStep turns the wait into
 * one silent step to Skip, adding the duration to the response-time constraint and delay when the
 * configuration tracks them. ToXML writes the activity back out with its timer attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.BPEL.Environment;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base; using Expression = PAT.BPEL.LTS.expression.Expression;
using PAT.BPEL.LTS.expression;
using PAT.Common.Classes.ModuleInterface;
using PAT.BPEL.Utility;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.Synthesis;
using PAT.BPEL.PPL;
using static PAT.BPEL.Assertions.DataStore;

namespace PAT.BPEL.LTS.activity
{
    public class Wait : Activity
    {
        public byte TimerID;
        public DurationExpression forExpression;
        public Expression untilExpression;

        /// <summary>
        /// Converts the generic for-expression into a DurationExpression by parsing its text as a
        /// duration, and starts with timer 0.
        /// </summary>
        public Wait(Expression forExpression, Expression untilExpression, Activity act)
            : this(forExpression == null ? null : new DurationExpression(Expression.GetExpressionXPath(forExpression), forExpression.expression), untilExpression,0, act)
        {
            
        }

        public Wait(DurationExpression forExpression, Expression untilExpression,byte TimerID, Activity act) : base(act)
        {
            this.forExpression = forExpression;
            this.untilExpression = untilExpression;
            this.TimerID = TimerID;

            // The identity string combines a fixed tag, the ids of both expressions and the base
            // ProcessID, and is then registered with DataManager, so the ID reflects the duration,
            // the until expression and the base activity.
            StringBuilder bldr = new StringBuilder(50);
            bldr.Append("`32");

            bldr.Append(BPELUtility.GetProcessID(forExpression));
            bldr.Append("$");

            bldr.Append(BPELUtility.GetProcessID(untilExpression));
            bldr.Append("$");

            bldr.Append(this.ProcessID);

            this.ProcessID = DataManager.InitializeProcessID(bldr.ToString());
        }

        public override BProcess SetTimer(byte newTimerID, Synthesis.ClockInfo clocks)
        {
            // A wait that already has a timer keeps it and returns itself; otherwise a new wait is
            // built under newTimerID, with new Activity(this) passed as its base.
            if (this.TimerID != 0)
            {
                clocks.AddInequality(this.TimerID, forExpression);
                return this;
            }
            else
            {
                //Add new ticker
                clocks.AddInequality(newTimerID, forExpression);
                return new Wait(forExpression, untilExpression, newTimerID, new Activity(this));
            }
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> nextSteps = new List<SynthesizeConfiguration>();
            if (this.IsBadState)
            {
                nextSteps.Add(new SynthesizeConfiguration(new BadState(eStep), "τ", BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));
                return nextSteps;
            }

            // Only the for form can produce a step; a wait with only an until expression throws
            // here.
            if (forExpression == null)
            {
                throw new NotImplementedException("Only supported <for> expression for wait.");
            }

            Constraint nextConstraint = eStep.RTConstraint;
            ResponseTimeDelay nextDelay = eStep.RTDelay;
            // The constraint and delay are cloned before being changed, so the configuration being
            // expanded keeps its own copies. When no constraint is tracked, both are passed on
            // unchanged. For example, PT2S under Seconds adds 2 to the delay.
            if (nextConstraint != null)
            {
                nextConstraint = eStep.RTConstraint.Clone();
                nextDelay = eStep.RTDelay.Clone();
                nextConstraint.AddInequality(this.TimerID, TimerOperationType.Normal_Wait, forExpression);
                nextDelay.AddInteger(forExpression.GetDelay());
            }

            string displayName = String.Format("[wait_{0}]", Expression.GetExpressionXPath(forExpression));
            nextSteps.Add(new SynthesizeConfiguration( new Skip(), "τ", displayName,
                eStep.BPELGlobalEnv, false, nextConstraint, nextDelay, BPELUtility.IsBadState(eStep ,this)));
            return nextSteps;
        }

        public bool hasFor()
        {
            return (forExpression != null);
        }

        public bool hasUntil()
        {
            return (untilExpression != null);
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter formatter = new XMLFormatter(PAT.BPEL.BPELParser.bom.Bpel11QNames.WAIT.LocalName, info.processNamespace);
            formatter.AddAttribute(GetStandardAttribute(info));
            // The timer attribute is written only once a timer has been assigned.
            if (this.TimerID != 0)
            {
                XName timeName = XName.Get(BPELConstant.Attr_TimerID, BPELConstant.BPELExtensionNamespace);
                formatter.AddAttribute(timeName, Constraint.ClockToString(TimerID));
            }
            formatter.AddContent(GetStandardElements(info));
            // If both forms are present, only for is written; with neither, no child element is
            // added.
            if (this.hasFor())
            {
                XMLFormatter forFormatter = new XMLFormatter("for", info.processNamespace);
                forFormatter.AddTextContent(Expression.GetExpressionXPath(this.forExpression));
                formatter.AddContent(forFormatter.ToXML());
            }
            else if (this.hasUntil())
            {
                XMLFormatter untilFormatter = new XMLFormatter("until", info.processNamespace);
                untilFormatter.AddTextContent(Expression.GetExpressionXPath(this.untilExpression));
                formatter.AddContent(untilFormatter.ToXML());
            }
            return formatter.ToXML();
        }
    }
}
